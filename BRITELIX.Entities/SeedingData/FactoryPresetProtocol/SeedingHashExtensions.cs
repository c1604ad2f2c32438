/*
 * Builds a comparable content hash for database entities and for the seed records they are matched
 * against. Each overload turns the relevant fields into lowercase, culture-invariant strings in a
 * fixed order and passes the list to CreateResult. Entity and seed overloads list the same fields
 * in the same order. On the entity side an enum contributes its EnumMember value, while the seed
 * side supplies its string, so the two hashes agree when the content agrees. Nested items such as
 * operation children, plate-map entries and sample groups contribute their own hashes, sorted
 * first, so the order of the input collection does not change the result. Ids, versions and audit
 * timestamps are left out.
 */
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.Json;

#pragma warning disable CA1305

namespace BRITELIX.Entities.SeedingData.FactoryPresetProtocol;

public static class SeedingHashExtensions
{
    /// <summary>
    /// Values keeps the exact normalized strings that went into Hash, so a hash mismatch can be
    /// traced back to the field that differs.
    /// </summary>
    public class SeedingHashResult
    {
        public List<string> Values { get; init; } = [];
        public string Hash { get; init; } = string.Empty;
    }

    #region Entity Extensions

    /// <summary>
    /// PlateTypeId is lowercased as a Guid and sits in the same slot as the seed's plate_type
    /// string, which is also lowercased, so the two match when plate_type holds the same GUID text,
    /// whatever its case.
    /// </summary>
    public static SeedingHashResult SeedingHashWithValues(this Protocol entity)
        => CreateResult(
        [
            NormalizeString(entity.Name),
            NormalizeString(entity.Description),
            NormalizeBool(entity.IsCurrent),
            NormalizeInt(entity.PlateFormat),
            NormalizeGuid(entity.PlateTypeId),
            NormalizeBool(entity.IsFactoryPreset),
        ]);

    /// <summary>
    /// The order of these 25 fields must stay in step with the SeedPlateType overload; moving or
    /// adding one on only one side makes every plate type hash differently.
    /// </summary>
    public static SeedingHashResult SeedingHashWithValues(this PlateType entity)
        => CreateResult(
        [
            NormalizeString(entity.Name),
            NormalizeBool(entity.IsFactoryPreset),
            NormalizeBool(entity.IsServiceType),
            NormalizeInt(entity.WellsX),
            NormalizeInt(entity.WellsY),
            NormalizeEnum(entity.WellShapeTop),
            NormalizeEnum(entity.WellShapeBottom),
            NormalizeDouble(entity.WellSpacing),
            NormalizeInt(entity.WellVolume),
            NormalizeDouble(entity.CornerWell1X),
            NormalizeDouble(entity.CornerWell1Y),
            NormalizeDouble(entity.CornerWell2X),
            NormalizeDouble(entity.CornerWell2Y),
            NormalizeDouble(entity.CornerWell3X),
            NormalizeDouble(entity.CornerWell3Y),
            NormalizeDouble(entity.CornerWell4X),
            NormalizeDouble(entity.CornerWell4Y),
            NormalizeDouble(entity.Height),
            NormalizeDouble(entity.WellDepth),
            NormalizeDouble(entity.FlangeHeight),
            NormalizeDouble(entity.WellDiameterTop),
            NormalizeDouble(entity.WellDiameterBottom),
            NormalizeBool(entity.IsProtrusionVisible),
            NormalizeEnum(entity.PlateColor),
            NormalizeEnum(entity.BottomTransparency),
        ]);

    /// <summary>
    /// FilenameParameters are joined in array order, so unlike child collections, reordering them
    /// changes the hash.
    /// </summary>
    public static SeedingHashResult SeedingHashWithValues(this AutoExport entity)
        => CreateResult(
        [
            NormalizeEnum(entity.Type),
            NormalizeString(entity.Filename),
            NormalizeEnumArray(entity.FilenameParameters),
            NormalizeEnum(entity.LayoutType),
            NormalizeEnum(entity.Format),
            NormalizeEnum(entity.Delimiter),
        ]);

    public static SeedingHashResult SeedingHashWithValues(this Calculation entity)
    {
        List<string> values =
        [
            NormalizeEnum(entity.Type),
            NormalizeInt(entity.Ordinal),
            NormalizeString(entity.DisplayName),
            NormalizeString(entity.Parameters),
        ];

        // Attributes are compared through their JSON text, so the entity and the seed hash the
        // same only when both serialize to identical text once lowercased.
        values.Add(NormalizeObject(entity.Attributes));

        return CreateResult(values);
    }

    public static SeedingHashResult SeedingHashWithValues(this Operation entity)
    {
        List<string> values =
        [
            NormalizeEnum(entity.Type),
            NormalizeInt(entity.Ordinal),
            NormalizeString(entity.Name),
            NormalizeString(entity.DisplayName),
        ];

        values.Add(NormalizeObject(entity.Attributes));

        // The child hashes are computed recursively and concatenated. The second OrderBy fully
        // re-sorts by hash, so the final order depends only on the hash values. For example, child
        // hashes "b2" and "a1" give "a1b2". Null children and an empty list both give "".
        values.Add(entity.Children?
            .OrderBy(child => child.Name)
            .Select(child => child.SeedingHashWithValues().Hash)
            .OrderBy(h => h)
            .Aggregate(string.Empty, (acc, h) => acc + h)
            ?? string.Empty);

        return CreateResult(values);
    }

    public static SeedingHashResult SeedingHashWithValues(this SampleGroup entity)
        => CreateResult(
        [
            NormalizeEnum(entity.Type),
            NormalizeString(entity.Label),
            NormalizeString(entity.Prefix),
            NormalizeString(entity.Color),
            NormalizeBool(entity.IsPredefined),
            NormalizeBool(entity.CanIndex),
            NormalizeBool(entity.IsIndexed),
            NormalizeInt(entity.SampleIndex),
            NormalizeDouble(entity.Concentration),
            NormalizeEnum(entity.ConcentrationUnits),
        ]);

    public static SeedingHashResult SeedingHashWithValues(this PlateMap entity)
    {
        List<string> values =
        [
            NormalizeString(entity.Name),
            NormalizeString(entity.Description),
            $"{NormalizeInt(entity.TargetFormat.row)},{NormalizeInt(entity.TargetFormat.column)}",
        ];

        // Each entry becomes "key:hash", with the key lowercased and the entries sorted by key,
        // then joined with ";" in the next step, for example "a1:<hash>;a2:<hash>". A null map
        // yields no entries.
        IEnumerable<string> mapEntries = entity.Map?
            .OrderBy(kvp => kvp.Key)
            .Select(kvp => $"{NormalizeString(kvp.Key)}:{kvp.Value.SeedingHashWithValues().Hash}")
            ?? [];

        values.Add(string.Join(";", mapEntries ?? []));

        // Sample groups are sorted by their own hashes, so a group's position in the list does not
        // affect the plate map's hash.
        string[] definedSampleGroupsHash = entity.DefinedSampleGroups?
            .Select(sg => sg.SeedingHashWithValues().Hash)
            .OrderBy(h => h)
            .ToArray() ?? [];

        values.Add(string.Join(";", definedSampleGroupsHash ?? []));

        return CreateResult(values);
    }

    #endregion
    #region Seed Extensions

    /// <summary>
    /// The hash is taken over an empty list, so every instance hashes identically; its content
    /// never counts as a difference.
    /// </summary>
    public static SeedingHashResult SeedingHashWithValues(this ProtocolsPlateMaps entity)
        => CreateResult([]);

    /// <summary>
    /// Slot for slot, this mirrors the Protocol overload, with plate_type lined up against
    /// PlateTypeId.
    /// </summary>
    public static SeedingHashResult SeedingHashWithValues(this SeedProtocol seed)
        => CreateResult(
        [
            NormalizeString(seed.name),
            NormalizeString(seed.description),
            NormalizeBool(seed.is_current),
            NormalizeInt(seed.plate_format),
            NormalizeString(seed.plate_type),
            NormalizeBool(seed.is_factory_preset),
        ]);

    public static SeedingHashResult SeedingHashWithValues(this SeedPlateType seed)
        => CreateResult(
        [
            NormalizeString(seed.name),
            NormalizeBool(seed.is_factory_preset),
            NormalizeBool(seed.is_service_type),
            NormalizeInt(seed.wellsX),
            NormalizeInt(seed.wellsY),
            NormalizeString(seed.well_shape_top),
            NormalizeString(seed.well_shape_bottom),
            NormalizeDouble(seed.well_spacing),
            NormalizeInt(seed.well_volume),
            NormalizeDouble(seed.corner_well_1X),
            NormalizeDouble(seed.corner_well_1Y),
            NormalizeDouble(seed.corner_well_2X),
            NormalizeDouble(seed.corner_well_2Y),
            NormalizeDouble(seed.corner_well_3X),
            NormalizeDouble(seed.corner_well_3Y),
            NormalizeDouble(seed.corner_well_4X),
            NormalizeDouble(seed.corner_well_4Y),
            NormalizeDouble(seed.height),
            NormalizeDouble(seed.well_depth),
            NormalizeDouble(seed.flange_height),
            NormalizeDouble(seed.well_diameter_top),
            NormalizeDouble(seed.well_diameter_bottom),
            NormalizeBool(seed.is_protrusion_visible),
            NormalizeString(seed.plate_color),
            NormalizeString(seed.bottom_transparency),
        ]);

    public static SeedingHashResult SeedingHashWithValues(this SeedProtocolsPlateMaps seed)
        => CreateResult([]);

    /// <summary>
    /// This mirrors the PlateMap overload. Map values are SeedSampleGroupValue items, while the
    /// defined groups use SeedSampleGroup. The two share a field order, so the same group hashes
    /// the same in either place.
    /// </summary>
    public static SeedingHashResult SeedingHashWithValues(this SeedPlateMap seed)
    {
        List<string> values =
        [
            NormalizeString(seed.name),
            NormalizeString(seed.description),
            $"{NormalizeInt(seed.target_format.row)},{NormalizeInt(seed.target_format.column)}",
        ];

        string[] mapEntries = seed.map?
            .OrderBy(entry => entry.key)
            .Select(entry => $"{NormalizeString(entry.key)}:{entry.value.SeedingHashWithValues().Hash}")
            .ToArray() ?? [];

        values.Add(string.Join(";", mapEntries ?? []));

        string[] definedSampleGroupsHash = seed.DefinedSampleGroups?
            .Select(sg => sg.SeedingHashWithValues().Hash)
            .OrderBy(h => h)
            .ToArray() ?? [];

        values.Add(string.Join(";", definedSampleGroupsHash ?? []));

        return CreateResult(values);
    }

    /// <summary>
    /// The fields are camelCase here, but their order and normalization match both SampleGroup and
    /// SeedSampleGroup.
    /// </summary>
    public static SeedingHashResult SeedingHashWithValues(this SeedSampleGroupValue seed)
        => CreateResult(
        [
            NormalizeString(seed.type),
            NormalizeString(seed.label),
            NormalizeString(seed.prefix),
            NormalizeString(seed.color),
            NormalizeBool(seed.isPredefined),
            NormalizeBool(seed.canIndex),
            NormalizeBool(seed.isIndexed),
            NormalizeInt(seed.sampleIndex),
            NormalizeDouble(seed.concentration),
            NormalizeString(seed.concentrationUnits),
        ]);

    public static SeedingHashResult SeedingHashWithValues(this SeedSampleGroup seed)
        => CreateResult(
        [
            NormalizeString(seed.type),
            NormalizeString(seed.label),
            NormalizeString(seed.prefix),
            NormalizeString(seed.color),
            NormalizeBool(seed.is_predefined),
            NormalizeBool(seed.can_index),
            NormalizeBool(seed.is_indexed),
            NormalizeInt(seed.sample_index),
            NormalizeDouble(seed.concentration),
            NormalizeString(seed.concentration_units),
        ]);

    public static SeedingHashResult SeedingHashWithValues(this SeedCalculation seed)
    {
        List<string> values =
        [
            NormalizeString(seed.type),
            NormalizeInt(seed.ordinal),
            NormalizeString(seed.display_name),
            NormalizeString(seed.parameters),
        ];

        values.Add(NormalizeObject(seed.attributes));

        return CreateResult(values);
    }

    /// <summary>
    /// Children are handled the same way as in the Operation overload, so both sides concatenate
    /// the same sorted child hashes.
    /// </summary>
    public static SeedingHashResult SeedingHashWithValues(this SeedOperation seed)
    {
        List<string> values =
        [
            NormalizeString(seed.type),
            NormalizeInt(seed.ordinal),
            NormalizeString(seed.name),
            NormalizeString(seed.display_name),
        ];

        values.Add(NormalizeObject(seed.attributes));

        values.Add(seed.children?
            .OrderBy(child => child.name)
            .Select(child => child.SeedingHashWithValues().Hash)
            .OrderBy(h => h)
            .Aggregate(string.Empty, (acc, h) => acc + h)
            ?? string.Empty);

        return CreateResult(values);
    }

    /// <summary>
    /// filename_parameters are lowercased and comma-joined, which matches NormalizeEnumArray when
    /// each string equals the enum's EnumMember value.
    /// </summary>
    public static SeedingHashResult SeedingHashWithValues(this SeedAutoExport seed)
        => CreateResult(
        [
            NormalizeString(seed.type),
            NormalizeString(seed.filename),
            NormalizeStringArray(seed.filename_parameters),
            NormalizeString(seed.layout_type),
            NormalizeString(seed.format),
            NormalizeString(seed.delimiter),
        ]);

    #endregion
    #region Normalization Helpers

    private static SeedingHashResult CreateResult(List<string> values)
        => new SeedingHashResult { Values = values, Hash = HashHelper.ComputeHash(values) };

    /// <summary>
    /// A null and an empty string both become "", so a missing description and an empty one hash
    /// alike.
    /// </summary>
    private static string NormalizeString(string? value)
        => (value ?? string.Empty).ToLowerInvariant();

    /// <summary>
    /// bool.ToString yields "True" or "False", which are lowered to "true" or "false". The nullable
    /// overload gives "" for null, which stays distinct from "false".
    /// </summary>
    private static string NormalizeBool(bool value)
        => value.ToString().ToLowerInvariant();

    private static string NormalizeBool(bool? value)
        => value?.ToString().ToLowerInvariant() ?? string.Empty;

    /// <summary>
    /// The invariant culture keeps the text the same on every machine, whatever the local number
    /// format.
    /// </summary>
    private static string NormalizeInt(int value)
        => value.ToString(CultureInfo.InvariantCulture);

    private static string NormalizeInt(int? value)
        => value?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;

    /// <summary>
    /// The "F6" format rounds to six decimals with a "." separator, so 127.76 becomes "127.760000".
    /// Values that differ only beyond the sixth decimal hash the same.
    /// </summary>
    private static string NormalizeDouble(double value)
        => value.ToString("F6", CultureInfo.InvariantCulture);

    private static string NormalizeDouble(double? value)
        => value?.ToString("F6", CultureInfo.InvariantCulture) ?? string.Empty;

    private static string NormalizeDateTime(DateTime value)
        => value.ToString("O", CultureInfo.InvariantCulture);

    private static string NormalizeDateTime(DateTime? value)
        => value?.ToString("O", CultureInfo.InvariantCulture) ?? string.Empty;

    private static string NormalizeGuid(Guid value)
        => value.ToString().ToLowerInvariant();

    private static string NormalizeGuid(Guid? value)
        => value?.ToString().ToLowerInvariant() ?? string.Empty;

    /// <summary>
    /// This uses the EnumMember value when the member has one and the member name otherwise, and
    /// lowercases the result. The nullable overload gives "" for null.
    /// </summary>
    private static string NormalizeEnum<T>(T value) where T : Enum
        => GetEnumMemberValue(value).ToLowerInvariant();

    private static string NormalizeEnum<T>(T? value) where T : struct, Enum
        => value.HasValue ? GetEnumMemberValue(value.Value).ToLowerInvariant() : string.Empty;

    /// <summary>
    /// A null array and an empty array both give "", so the two cannot be told apart in the hash.
    /// </summary>
    private static string NormalizeEnumArray<T>(T[] values) where T : Enum
        => values == null || values.Length == 0 ? string.Empty : string.Join(",", values.Select(v => GetEnumMemberValue(v).ToLowerInvariant()));

    private static string NormalizeStringArray(string[] values)
        => values == null || values.Length == 0 ? string.Empty : string.Join(",", values.Select(NormalizeString));

    #pragma warning disable CA1031 // Exception handling is intentionally broad to ensure no exceptions break the application.
    /// <summary>
    /// Serializes the value with the project's shared options. If serialization throws, it falls
    /// back to ToString, so the hash call itself never fails on an unserializable object.
    /// </summary>
    private static string NormalizeObject(object? value)
    {
        if (value is null)
        {
            return string.Empty;
        }

        try
        {
            JsonSerializerOptions options = Converters.JsonSerializationOptions.SerializationOptions(false);
            string json = JsonSerializer.Serialize(value, options);
            return NormalizeString(json);
        }
        catch (Exception)
        {
            return NormalizeString(value.ToString());
        }
    }
    #pragma warning restore CA1031

    /// <summary>
    /// The member is looked up by the text of ToString. A value with no named member, for example
    /// (MyEnum)5 giving "5", finds no member, so the plain ToString text is returned.
    /// </summary>
    private static string GetEnumMemberValue<T>(T enumValue) where T : Enum
    {
        MemberInfo[] memberInfo = typeof(T).GetMember(enumValue.ToString());

        if (memberInfo.Length > 0)
        {
            EnumMemberAttribute? enumMemberAttribute = memberInfo[0].GetCustomAttribute<EnumMemberAttribute>();

            if (enumMemberAttribute?.Value != null)
            {
                return enumMemberAttribute.Value;
            }
        }

        return enumValue.ToString();
    }

    #endregion
}
