/*
 * Decides whether protocol data from different sources hold the same seeding content by comparing
 * the string hashes from each object's SeedingHashWithValues call, not by comparing fields one by
 * one. There are three families of public checks: entity against entity, entity against seed
 * record, and seed against seed, where the seed version looks up child rows in a
 * FactoryPresetProtocolsSeedData set by protocol id and version. In every comparison two nulls
 * count as equal and a single null is a mismatch. Each multi-part check returns at the first part
 * that differs. List checks sort hashes so element order does not matter, and when logMismatch is
 * set the differing hashes or field values go to the shared logger at debug level.
 */
using BRITELIX.ErrorLogger;

namespace BRITELIX.Entities.SeedingData.FactoryPresetProtocol;

/// <summary>
/// Holds no state except the logger, so the methods can be called in any order and need no setup.
/// </summary>
public static class ProtocolComparisons
{
    /// <summary>
    /// Shared singleton logger, used only for Debug-level mismatch messages from the logging
    /// helpers below.
    /// </summary>
    private static readonly ILoggingProvider _logger = LoggingProvider.Instance;

    /// <summary>
    /// Reports which per-field value strings differ between two hash results. Except works on
    /// distinct values and ignores position. For example, values1 ["A","B"] and values2 ["B","C"]
    /// log 'A' as only in Object1 and 'C' as only in Object2, while 'B' is not shown. A value
    /// present on both sides is never reported, even if it sits at a different index or appears a
    /// different number of times.
    /// </summary>
    private static void LogDetailedMismatch(string? objectType, List<string> values1, List<string> values2)
    {
        // The header is written on every call, even when both difference lists below turn out
        // empty.
        _logger.Debug($"Detailed mismatch in {objectType ?? string.Empty} comparison:");

        // Show which values are in list 1 but not in list 2 (using set difference for efficiency)
        List<string> onlyInList1 = values1.Except(values2).ToList();

        // Each side is logged only when it is non-empty, so a mismatch caused only by position or
        // repeated values prints just the header.
        if (onlyInList1.Any())
        {
            // Each value is wrapped in single quotes so empty or whitespace-only values stay
            // visible in the joined list, and the count tells how many distinct values are listed.
            _logger.Debug($"  Only in Object1 ({onlyInList1.Count}): [{string.Join(", ", onlyInList1.Select(v => $"'{v}'"))}]");
        }

        // Show which values are in list 2 but not in list 1 (using set difference for efficiency)
        List<string> onlyInList2 = values2.Except(values1).ToList();

        if (onlyInList2.Any())
        {
            // Same as the Object1 line, for values that appear only in the second list.
            _logger.Debug(
                $"  Only in Object2 ({onlyInList2.Count}): [{string.Join(", ", onlyInList2.Select(v => $"'{v}'"))}]");
        }
    }

    /// <summary>
    /// Decides whether two hash result lists hold the same Hash strings in any order. Only Hash is
    /// used here; the Values lists are ignored, and a mismatch log shows hashes, not field values.
    /// Calls to SequenceEqual from this class's methods with two result lists bind to this method.
    /// The call on List&lt;string&gt; inside it still binds to the LINQ extension, because this
    /// method is not an extension method.
    /// </summary>
    private static bool SequenceEqual(List<SeedingHashExtensions.SeedingHashResult> results1, List<SeedingHashExtensions.SeedingHashResult> results2, bool logMismatch, string? objectType = null)
    {
        // Sorting removes input order from the comparison: ["b","a"] and ["a","b"] both become
        // ["a","b"]. Both sides use the same default string comparer, so equal hash sets sort
        // identically.
        var hashes1 = results1.OrderBy(r => r.Hash).Select(r => r.Hash).ToList();
        var hashes2 = results2.OrderBy(r => r.Hash).Select(r => r.Hash).ToList();

        // Check if counts are equal
        if (hashes1.Count != hashes2.Count)
        {
            // A count difference returns false without logging, even when logMismatch is true.
            return false;
        }

        // Identical sorted sequences mean every hash pairs up one to one, so no difference lists
        // are needed.
        if (hashes1.SequenceEqual(hashes2))
        {
            return true;
        }

        // Set differences of distinct hashes. They serve both the decision below and the log
        // message.
        List<string> itemsOnlyInList1 = hashes1.Except(hashes2).ToList();
        List<string> itemsOnlyInList2 = hashes2.Except(hashes1).ToList();

        // Reached only after the sorted sequences differed element by element. From here the two
        // sides are compared as sets of distinct hashes.
        if (itemsOnlyInList1.Count == 0 && itemsOnlyInList2.Count == 0)
        {
            return true;
        }

        // Logging happens only on this path. Count mismatches returned earlier and are never
        // logged.
        if (logMismatch)
        {
            // Writes the hashes missing from each side, joined by ", " and separated by " vs ". A
            // null objectType prints as an empty label.
            _logger.Debug($"{objectType}: {string.Join(", ", itemsOnlyInList1)} vs {string.Join(", ", itemsOnlyInList2)}");
        }
        return false;
    }

    /// <summary>
    /// Compares two protocols by their seeding data fields only (ignoring IDs, timestamps, and other non-seeding related properties)
    /// </summary>
    /// <param name="protocol1">The first protocol to compare</param>
    /// <param name="protocol2">The second protocol to compare</param>
    /// <returns>True if the protocols have the same seeding data, false otherwise</returns>
    public static bool CompareProtocolsSeedingData(Protocol protocol1, Protocol protocol2)
    {
        // The parameters are declared non-nullable, yet two nulls still compare equal and one null
        // returns false.
        if (protocol1 == null && protocol2 == null)
        {
            return true;
        }

        if (protocol1 == null || protocol2 == null)
        {
            return false;
        }

        // Compare only the seeding data fields
        if (protocol1.SeedingHashWithValues().Hash != protocol2.SeedingHashWithValues().Hash)
        {
            // The protocol's own hash is checked before any child part, so a difference here
            // returns without hashing plate type, plate map or any list.
            return false;
        }

        // Compare PlateType
        if (!ComparePlateTypes(protocol1.PlateType, protocol2.PlateType))
        {
            // None of the checks in this method log. The private entity helpers either have no
            // logging path or pass false to SequenceEqual.
            return false;
        }

        // Compare PlateMap
        if (!ComparePlateMaps(protocol1.PlateMap, protocol2.PlateMap))
        {
            return false;
        }

        // Compare Operations
        if (!CompareOperationLists(protocol1.Operations, protocol2.Operations))
        {
            // Operations are compared by sorted hashes, so the same operations in a different list
            // order still match.
            return false;
        }

        // Compare Calculations
        if (!CompareCalculationLists(protocol1.Calculations, protocol2.Calculations))
        {
            return false;
        }

        // Compare AutoExports
        if (!CompareAutoExportLists(protocol1.AutoExports, protocol2.AutoExports))
        {
            return false;
        }

        // Compare ProtocolsPlateMaps
        if (!CompareProtocolsPlateMapLists(protocol1.ProtocolsPlateMaps, protocol2.ProtocolsPlateMaps))
        {
            return false;
        }

        // Reached only when the protocol hash and all six child comparisons agree.
        return true;
    }

    /// <summary>
    /// Checks a stored protocol entity against a seed record in this order: protocol, plate type,
    /// operations, calculations, auto exports, protocol plate-map links, plate map. It returns at
    /// the first part that differs, so later parts are neither hashed nor logged. Children come
    /// from each object's own properties, not from a seed data set.
    /// </summary>
    public static bool CompareProtocolEntityWithSeedData(
        Protocol? protocolEntity,
        SeedProtocol? seedProtocol,
        bool logMismatch
    )
    {
        // Two nulls count as matching, so an absent entity and an absent seed report no
        // difference.
        if (protocolEntity == null && seedProtocol == null)
        {
            return true;
        }

        if (protocolEntity == null || seedProtocol == null)
        {
            return false;
        }

        // Compare protocol
        if (!CompareProtocolWithSeed(protocolEntity, seedProtocol, logMismatch))
        {
            // With logMismatch true, only the first failing part is logged, because each step
            // returns as soon as it fails.
            return false;
        }

        // Compare plate types
        if (!ComparePlateTypeWithSeed(protocolEntity.PlateType, seedProtocol.PlateType, logMismatch))
        {
            return false;
        }

        // Compare operations
        if (!CompareOperationListWithSeeds(protocolEntity.Operations, seedProtocol.Operations, logMismatch))
        {
            // Entity and seed operation lists must have equal counts before their hashes are
            // compared in any order.
            return false;
        }

        // Compare calculations
        if (!CompareCalculationListWithSeeds(protocolEntity.Calculations, seedProtocol.Calculations, logMismatch))
        {
            return false;
        }

        // Compare auto exports
        if (!CompareAutoExportListWithSeeds(protocolEntity.AutoExports, seedProtocol.AutoExports, logMismatch))
        {
            return false;
        }

        // Compare protocols plate maps
        if (!CompareProtocolsPlateMapListWithSeeds(
                protocolEntity.ProtocolsPlateMaps,
                seedProtocol.ProtocolsPlateMaps,
                logMismatch
            )
           )
        {
            // The link rows between protocol and plate maps are compared as a list, independently
            // of the single PlateMap checked next.
            return false;
        }

        // Compare plate maps (if applicable)
        if (!ComparePlateMapWithSeed(protocolEntity.PlateMap, seedProtocol.PlateMap, logMismatch))
        {
            // The plate map is compared last; a null on both sides passes.
            return false;
        }

        return true;
    }

    /// <summary>
    /// Compares two seed protocols together with their related rows, each drawn from its own seed
    /// data set. The plate type is found through the protocol's plate_type id. Operations,
    /// calculations, auto exports and protocol plate-map links are kept only when both protocol_id
    /// and protocol_version match, so rows for another version of the same protocol are left out.
    /// </summary>
    public static bool CompareSeedProtocolsWithDependencies(
        SeedProtocol? seedProtocol1,
        FactoryPresetProtocolsSeedData? seedData1,
        SeedProtocol? seedProtocol2,
        FactoryPresetProtocolsSeedData? seedData2,
        bool logMismatch
    )
    {
        if (seedProtocol1 == null && seedProtocol2 == null)
        {
            return true;
        }

        // The seed data sets matter only once at least one protocol is non-null. When both
        // protocols are null the method has already returned true, whatever seedData1 and
        // seedData2 hold.
        if (seedProtocol1 == null || seedProtocol2 == null || seedData1 == null || seedData2 == null)
        {
            return false;
        }

        // Compare seed protocols
        if (!CompareSeedProtocols(seedProtocol1, seedProtocol2, logMismatch))
        {
            // The protocols' own hashes must agree before any dependent row is looked up.
            return false;
        }

        // Find and compare plate types
        SeedPlateType? plateType1 = seedData1.plate_type?.FirstOrDefault(pt => pt.id == seedProtocol1.plate_type);
        SeedPlateType? plateType2 = seedData2.plate_type?.FirstOrDefault(pt => pt.id == seedProtocol2.plate_type);

        // Two missing plate types compare equal, so this step passes when neither data set
        // contains the referenced id. One found and one missing fails.
        if (!CompareSeedPlateTypes(plateType1, plateType2, logMismatch))
        {
            return false;
        }

        // Find and compare operations by protocol reference
        List<SeedOperation>? operations1 = seedData1.operation?.Where(op => op.protocol_id == seedProtocol1.id
                                                               && op.protocol_version == seedProtocol1.version
                                                              )
            .ToList();
        // Calculations use the same id-and-version filter as operations.
        List<SeedCalculation>? calculations1 = seedData1.calculation?.Where(calc => calc.protocol_id == seedProtocol1.id
                                                                        && calc.protocol_version ==
                                                                        seedProtocol1.version
                                                                      )
            .ToList();
        // Auto exports are filtered the same way, by protocol id and version.
        List<SeedAutoExport>? autoExports1 = seedData1.auto_export
            ?.Where(ae => ae.protocol_id == seedProtocol1.id && ae.protocol_version == seedProtocol1.version)
            .ToList();
        // Protocol plate-map link rows for this protocol id and version.
        List<SeedProtocolsPlateMaps>? pppm1 = seedData1.protocols_plate_maps?.Where(ppm => ppm.protocol_id == seedProtocol1.id
                                                                           && ppm.protocol_version ==
                                                                           seedProtocol1.version
                                                                         )
            .ToList();

        // Same filters on the second data set, using the second protocol's id and version. The two
        // protocols need not share an id, since only hashes of the matched rows are compared
        // later.
        List<SeedOperation>? operations2 = seedData2.operation?.Where(op => op.protocol_id == seedProtocol2.id
                                                               && op.protocol_version == seedProtocol2.version
                                                              )
            .ToList();
        List<SeedCalculation>? calculations2 = seedData2.calculation?.Where(calc => calc.protocol_id == seedProtocol2.id
                                                                        && calc.protocol_version ==
                                                                        seedProtocol2.version
                                                                      )
            .ToList();
        List<SeedAutoExport>? autoExports2 = seedData2.auto_export
            ?.Where(ae => ae.protocol_id == seedProtocol2.id && ae.protocol_version == seedProtocol2.version)
            .ToList();
        List<SeedProtocolsPlateMaps>? pppm2 = seedData2.protocols_plate_maps?.Where(ppm => ppm.protocol_id == seedProtocol2.id
                                                                           && ppm.protocol_version ==
                                                                           seedProtocol2.version
                                                                         )
            .ToList();


        // A null source collection gives a null list, while a collection with no matching rows
        // gives an empty list. The list comparers treat null and empty as different, so a data set
        // lacking an operation collection fails against one whose collection has no rows for this
        // protocol.
        if (!CompareSeedOperationLists(operations1, operations2, logMismatch))
        {
            return false;
        }

        if (!CompareSeedCalculationLists(calculations1, calculations2, logMismatch))
        {
            return false;
        }

        if (!CompareSeedAutoExportLists(autoExports1, autoExports2, logMismatch))
        {
            return false;
        }

        if (!CompareSeedProtocolsPlateMapLists(pppm1, pppm2, logMismatch))
        {
            return false;
        }

        // Reached only when the protocol, plate type and all four filtered row lists match.
        return true;
    }


    /// <summary>
    /// Order-independent comparison of two seed operation lists by hash. Counts are checked before
    /// hashing, so lists of different sizes fail without computing any hash and without logging.
    /// </summary>
    public static bool CompareSeedOperationLists(List<SeedOperation>? seeds1, List<SeedOperation>? seeds2, bool logMismatch)
    {
        // Check if both collections are null
        if (seeds1 == null && seeds2 == null)
        {
            return true;
        }

        if (seeds1 == null || seeds2 == null)
        {
            return false;
        }

        // Check if counts are equal
        if (seeds1.Count != seeds2.Count)
        {
            return false;
        }

        // SequenceEqual sorts by Hash again, so the order produced here does not affect the
        // result.
        List<SeedingHashExtensions.SeedingHashResult> results1 = seeds1.Select(op => op.SeedingHashWithValues()).OrderBy(r => r.Hash).ToList();
        List<SeedingHashExtensions.SeedingHashResult> results2 = seeds2.Select(op => op.SeedingHashWithValues()).OrderBy(r => r.Hash).ToList();
        // nameof gives the plain type name, which becomes the label on the mismatch log line.
        return SequenceEqual(results1, results2, logMismatch, nameof(SeedOperation));
    }

    /// <summary>
    /// Same null, count and sorted-hash steps as the operation list check, applied to seed
    /// calculations.
    /// </summary>
    public static bool CompareSeedCalculationLists(List<SeedCalculation>? seeds1, List<SeedCalculation>? seeds2, bool logMismatch)
    {
        // Check if both collections are null
        if (seeds1 == null && seeds2 == null)
        {
            return true;
        }

        if (seeds1 == null || seeds2 == null)
        {
            return false;
        }

        // Check if counts are equal
        if (seeds1.Count != seeds2.Count)
        {
            return false;
        }

        // Each calculation is hashed once. The Values lists are carried along but not used by
        // SequenceEqual.
        List<SeedingHashExtensions.SeedingHashResult> results1 = seeds1.Select(calc => calc.SeedingHashWithValues()).OrderBy(r => r.Hash).ToList();
        List<SeedingHashExtensions.SeedingHashResult> results2 = seeds2.Select(calc => calc.SeedingHashWithValues()).OrderBy(r => r.Hash).ToList();
        return SequenceEqual(results1, results2, logMismatch, nameof(SeedCalculation));
    }

    /// <summary>
    /// Same pattern for seed auto export lists: null rules, then count, then sorted hashes.
    /// </summary>
    public static bool CompareSeedAutoExportLists(List<SeedAutoExport>? seeds1, List<SeedAutoExport>? seeds2, bool logMismatch)
    {
        // Check if both collections are null
        if (seeds1 == null && seeds2 == null)
        {
            return true;
        }

        if (seeds1 == null || seeds2 == null)
        {
            return false;
        }

        // Check if counts are equal
        if (seeds1.Count != seeds2.Count)
        {
            return false;
        }

        List<SeedingHashExtensions.SeedingHashResult> results1 = seeds1.Select(ae => ae.SeedingHashWithValues()).OrderBy(r => r.Hash).ToList();
        List<SeedingHashExtensions.SeedingHashResult> results2 = seeds2.Select(ae => ae.SeedingHashWithValues()).OrderBy(r => r.Hash).ToList();
        return SequenceEqual(results1, results2, logMismatch, nameof(SeedAutoExport));
    }

    /// <summary>
    /// Same pattern for seed protocol plate-map link lists.
    /// </summary>
    public static bool CompareSeedProtocolsPlateMapLists(List<SeedProtocolsPlateMaps>? seeds1, List<SeedProtocolsPlateMaps>? seeds2, bool logMismatch)
    {
        // Check if both collections are null
        if (seeds1 == null && seeds2 == null)
        {
            return true;
        }

        if (seeds1 == null || seeds2 == null)
        {
            return false;
        }

        // Check if counts are equal
        if (seeds1.Count != seeds2.Count)
        {
            return false;
        }

        List<SeedingHashExtensions.SeedingHashResult> results1 = seeds1.Select(ppm => ppm.SeedingHashWithValues()).OrderBy(r => r.Hash).ToList();
        List<SeedingHashExtensions.SeedingHashResult> results2 = seeds2.Select(ppm => ppm.SeedingHashWithValues()).OrderBy(r => r.Hash).ToList();
        return SequenceEqual(results1, results2, logMismatch, nameof(SeedProtocolsPlateMaps));
    }

    /// <summary>
    /// Same pattern for seed sample group lists. An empty list on both sides passes, because the
    /// counts match and the sorted hash sequences are both empty.
    /// </summary>
    public static bool CompareSeedSampleGroupLists(List<SeedSampleGroup>? seeds1, List<SeedSampleGroup>? seeds2, bool logMismatch)
    {
        // Check if both collections are null
        if (seeds1 == null && seeds2 == null)
        {
            return true;
        }

        if (seeds1 == null || seeds2 == null)
        {
            return false;
        }

        // Check if counts are equal
        if (seeds1.Count != seeds2.Count)
        {
            return false;
        }

        List<SeedingHashExtensions.SeedingHashResult> results1 = seeds1.Select(sg => sg.SeedingHashWithValues()).OrderBy(r => r.Hash).ToList();
        List<SeedingHashExtensions.SeedingHashResult> results2 = seeds2.Select(sg => sg.SeedingHashWithValues()).OrderBy(r => r.Hash).ToList();
        return SequenceEqual(results1, results2, logMismatch, nameof(SeedSampleGroup));
    }

    /// <summary>
    /// Same pattern for seed plate type lists. Duplicated plate types are compared by their hashes
    /// like any other element.
    /// </summary>
    public static bool CompareSeedPlateTypeLists(List<SeedPlateType>? seeds1, List<SeedPlateType>? seeds2, bool logMismatch)
    {
        // Check if both collections are null
        if (seeds1 == null && seeds2 == null)
        {
            return true;
        }

        if (seeds1 == null || seeds2 == null)
        {
            return false;
        }

        // Check if counts are equal
        if (seeds1.Count != seeds2.Count)
        {
            return false;
        }

        List<SeedingHashExtensions.SeedingHashResult> results1 = seeds1.Select(pt => pt.SeedingHashWithValues()).OrderBy(r => r.Hash).ToList();
        List<SeedingHashExtensions.SeedingHashResult> results2 = seeds2.Select(pt => pt.SeedingHashWithValues()).OrderBy(r => r.Hash).ToList();
        return SequenceEqual(results1, results2, logMismatch, nameof(SeedPlateType));
    }

    /// <summary>
    /// Same pattern for seed plate map lists.
    /// </summary>
    public static bool CompareSeedPlateMapLists(List<SeedPlateMap>? seeds1, List<SeedPlateMap>? seeds2, bool logMismatch)
    {
        // Check if both collections are null
        if (seeds1 == null && seeds2 == null)
        {
            return true;
        }

        if (seeds1 == null || seeds2 == null)
        {
            return false;
        }

        // Check if counts are equal
        if (seeds1.Count != seeds2.Count)
        {
            return false;
        }

        List<SeedingHashExtensions.SeedingHashResult> results1 = seeds1.Select(pm => pm.SeedingHashWithValues()).OrderBy(r => r.Hash).ToList();
        List<SeedingHashExtensions.SeedingHashResult> results2 = seeds2.Select(pm => pm.SeedingHashWithValues()).OrderBy(r => r.Hash).ToList();
        return SequenceEqual(results1, results2, logMismatch, nameof(SeedPlateMap));
    }

    // Individual entity vs seed comparison methods
    public static bool CompareProtocolWithSeed(Protocol? entity, SeedProtocol? seed, bool logMismatch)
    {
        // Both absent counts as a match, which is how optional single children are handled across
        // this class.
        if (entity == null && seed == null)
        {
            return true;
        }

        if (entity == null || seed == null)
        {
            return false;
        }

        // Equality depends on the entity type and the seed type each producing a hash over the
        // same fields in the same form. The Values lists are used only to explain a mismatch in
        // the log.
        SeedingHashExtensions.SeedingHashResult entry = entity.SeedingHashWithValues();
        SeedingHashExtensions.SeedingHashResult seedHash = seed.SeedingHashWithValues();
        // Hash strings are compared with string ==, which is ordinal and case-sensitive.
        bool areEqual = entry.Hash == seedHash.Hash;

        if (!areEqual && logMismatch)
        {
            // In the log, Object1 is the entity's values and Object2 the seed's values, following
            // the argument order.
            LogDetailedMismatch("Protocol vs SeedProtocol", entry.Values, seedHash.Values);
        }
        return areEqual;
    }
    /// <summary>
    /// Single plate type, entity against seed. Used by the entity-versus-seed protocol check for
    /// the protocol's plate type.
    /// </summary>
    public static bool ComparePlateTypeWithSeed(PlateType? entity, SeedPlateType? seed, bool logMismatch)
    {
        if (entity == null && seed == null)
        {
            return true;
        }

        if (entity == null || seed == null)
        {
            return false;
        }

        SeedingHashExtensions.SeedingHashResult seedingHashWithValues = entity.SeedingHashWithValues();
        SeedingHashExtensions.SeedingHashResult seedingHash = seed.SeedingHashWithValues();
        bool areEqual = seedingHashWithValues.Hash == seedingHash.Hash;
        if (!areEqual && logMismatch)
        {
            // The entity's values are passed first, so they appear under Object1.
            LogDetailedMismatch("PlateType vs SeedPlateType", seedingHashWithValues.Values, seedingHash.Values);
        }

        return areEqual;
    }
    /// <summary>
    /// Single plate map, entity against seed. This is the last step of the entity-versus-seed
    /// protocol check.
    /// </summary>
    public static bool ComparePlateMapWithSeed(PlateMap? entity, SeedPlateMap? seed, bool logMismatch)
    {
        if (entity == null && seed == null)
        {
            return true;
        }

        if (entity == null || seed == null)
        {
            return false;
        }

        SeedingHashExtensions.SeedingHashResult entry = entity.SeedingHashWithValues();
        SeedingHashExtensions.SeedingHashResult seedHash = seed.SeedingHashWithValues();
        bool areEqual = entry.Hash == seedHash.Hash;
        if (!areEqual && logMismatch)
        {
            LogDetailedMismatch("PlateMap vs SeedPlateMap", entry.Values, seedHash.Values);
        }

        return areEqual;
    }
    /// <summary>
    /// Single sample group entity against a SeedSampleGroup record, using the same hash-then-log
    /// steps.
    /// </summary>
    public static bool CompareSampleGroupWithSeed(SampleGroup? entity, SeedSampleGroup? seed, bool logMismatch)
    {
        if (entity == null && seed == null)
        {
            return true;
        }

        if (entity == null || seed == null)
        {
            return false;
        }

        SeedingHashExtensions.SeedingHashResult eh = entity.SeedingHashWithValues();
        SeedingHashExtensions.SeedingHashResult sh = seed.SeedingHashWithValues();
        bool areEqual = eh.Hash == sh.Hash;
        if (!areEqual && logMismatch)
        {
            LogDetailedMismatch("SampleGroup vs SeedSampleGroup", eh.Values, sh.Values);
        }

        return areEqual;
    }
    /// <summary>
    /// Compares a sample group entity with a different seed type, SeedSampleGroupValue. A match
    /// requires both SeedingHashWithValues calls to hash the same content.
    /// </summary>
    public static bool CompareSampleGroupWithSeedValue(SampleGroup? entity, SeedSampleGroupValue? seed, bool logMismatch)
    {
        if (entity == null && seed == null)
        {
            return true;
        }

        if (entity == null || seed == null)
        {
            return false;
        }

        SeedingHashExtensions.SeedingHashResult eh = entity.SeedingHashWithValues();
        SeedingHashExtensions.SeedingHashResult sh = seed.SeedingHashWithValues();
        bool areEqual = eh.Hash == sh.Hash;
        if (!areEqual && logMismatch)
        {
            LogDetailedMismatch("SampleGroup vs SeedSampleGroupValue", eh.Values, sh.Values);
        }

        return areEqual;
    }
    /// <summary>
    /// Single calculation, entity against seed. It follows the same null rules and hash equality as
    /// the other single-item checks.
    /// </summary>
    public static bool CompareCalculationWithSeed(Calculation? entity, SeedCalculation? seed, bool logMismatch)
    {
        if (entity == null && seed == null)
        {
            return true;
        }

        if (entity == null || seed == null)
        {
            return false;
        }

        SeedingHashExtensions.SeedingHashResult entry = entity.SeedingHashWithValues();
        SeedingHashExtensions.SeedingHashResult seedHash = seed.SeedingHashWithValues();
        bool areEqual = entry.Hash == seedHash.Hash;
        if (!areEqual && logMismatch)
        {
            LogDetailedMismatch("Calculation vs SeedCalculation", entry.Values, seedHash.Values);
        }

        return areEqual;
    }
    /// <summary>
    /// Single operation, entity against seed, with values logged on mismatch when requested.
    /// </summary>
    public static bool CompareOperationWithSeed(Operation? entity, SeedOperation? seed, bool logMismatch)
    {
        if (entity == null && seed == null)
        {
            return true;
        }

        if (entity == null || seed == null)
        {
            return false;
        }

        SeedingHashExtensions.SeedingHashResult entry = entity.SeedingHashWithValues();
        SeedingHashExtensions.SeedingHashResult seedHash = seed.SeedingHashWithValues();
        bool areEqual = entry.Hash == seedHash.Hash;
        if (!areEqual && logMismatch)
        {
            LogDetailedMismatch("Operation vs SeedOperation", entry.Values, seedHash.Values);
        }

        return areEqual;
    }
    /// <summary>
    /// Single auto export, entity against seed.
    /// </summary>
    public static bool CompareAutoExportWithSeed(AutoExport? entity, SeedAutoExport? seed, bool logMismatch)
    {
        if (entity == null && seed == null)
        {
            return true;
        }

        if (entity == null || seed == null)
        {
            return false;
        }

        SeedingHashExtensions.SeedingHashResult entry = entity.SeedingHashWithValues();
        SeedingHashExtensions.SeedingHashResult seedHash = seed.SeedingHashWithValues();
        bool areEqual = entry.Hash == seedHash.Hash;
        if (!areEqual && logMismatch)
        {
            LogDetailedMismatch("AutoExport vs SeedAutoExport", entry.Values, seedHash.Values);
        }

        return areEqual;
    }
    /// <summary>
    /// Single protocol plate-map link, entity against seed.
    /// </summary>
    public static bool CompareProtocolsPlateMapWithSeed(ProtocolsPlateMaps? entity, SeedProtocolsPlateMaps? seed, bool logMismatch)
    {
        if (entity == null && seed == null)
        {
            return true;
        }

        if (entity == null || seed == null)
        {
            return false;
        }

        SeedingHashExtensions.SeedingHashResult entry = entity.SeedingHashWithValues();
        SeedingHashExtensions.SeedingHashResult seedHash = seed.SeedingHashWithValues();
        bool areEqual = entry.Hash == seedHash.Hash;
        if (!areEqual && logMismatch)
        {
            LogDetailedMismatch("ProtocolsPlateMaps vs SeedProtocolsPlateMaps", entry.Values, seedHash.Values);
        }

        return areEqual;
    }

    // List comparison methods comparing Entity vs Seed collections
    public static bool CompareOperationListWithSeeds(List<Operation>? entities, List<SeedOperation>? seeds,
        bool logMismatch)
    {
        // Null on both sides is a match, while a null list and an empty list are not.
        if (entities == null && seeds == null)
        {
            return true;
        }

        if (entities == null || seeds == null)
        {
            return false;
        }

        // A count mismatch returns before hashing, so it is never logged.
        if (entities.Count != seeds.Count)
        {
            return false;
        }

        // Hashes are not pre-sorted here; SequenceEqual sorts both sides by Hash, which makes
        // entity list order irrelevant.
        List<SeedingHashExtensions.SeedingHashResult> entityHashes = entities.Select(op => op.SeedingHashWithValues()).ToList();
        List<SeedingHashExtensions.SeedingHashResult> seedHashes = seeds.Select(op => op.SeedingHashWithValues()).ToList();
        // The label names both types, so the log line reads as entity hashes versus seed hashes.
        return SequenceEqual(entityHashes, seedHashes, logMismatch, $"{nameof(Operation)} vs {nameof(SeedOperation)}");
    }
    public static bool CompareCalculationListWithSeeds(List<Calculation>? entities, List<SeedCalculation>? seeds,
        bool logMismatch)
    {
        if (entities == null && seeds == null)
        {
            return true;
        }

        if (entities == null || seeds == null)
        {
            return false;
        }

        if (entities.Count != seeds.Count)
        {
            return false;
        }

        List<SeedingHashExtensions.SeedingHashResult> entityHashes = entities.Select(calc => calc.SeedingHashWithValues()).ToList();
        List<SeedingHashExtensions.SeedingHashResult> seedHashes = seeds.Select(calc => calc.SeedingHashWithValues()).ToList();
        // Any calculation hash missing from the other side fails the list, and the missing hashes
        // are logged when logMismatch is true.
        return SequenceEqual(entityHashes, seedHashes, logMismatch, $"{nameof(Calculation)} vs {nameof(SeedCalculation)}");
    }
    public static bool CompareAutoExportListWithSeeds(List<AutoExport>? entities, List<SeedAutoExport>? seeds,
        bool logMismatch)
    {
        if (entities == null && seeds == null)
        {
            return true;
        }

        if (entities == null || seeds == null)
        {
            return false;
        }

        if (entities.Count != seeds.Count)
        {
            return false;
        }


        List<SeedingHashExtensions.SeedingHashResult> entityHashes = entities.Select(ae => ae.SeedingHashWithValues()).ToList();
        List<SeedingHashExtensions.SeedingHashResult> seedHashes = seeds.Select(ae => ae.SeedingHashWithValues()).ToList();
        // Auto exports are matched by hash only, so two entries that hash alike can pair up
        // regardless of their position.
        return SequenceEqual(entityHashes, seedHashes, logMismatch, $"{nameof(AutoExport)} vs {nameof(SeedAutoExport)}");
    }
    public static bool CompareProtocolsPlateMapListWithSeeds(List<ProtocolsPlateMaps>? entities, List<SeedProtocolsPlateMaps>? seeds, bool logMismatch)
    {
        if (entities == null && seeds == null)
        {
            return true;
        }

        if (entities == null || seeds == null)
        {
            return false;
        }

        if (entities.Count != seeds.Count)
        {
            return false;
        }

        List<SeedingHashExtensions.SeedingHashResult> entityHashes = entities.Select(ppm => ppm.SeedingHashWithValues())
            .ToList();
        List<SeedingHashExtensions.SeedingHashResult> seedHashes = seeds.Select(ppm => ppm.SeedingHashWithValues()).ToList();
        // Protocol plate-map link rows are matched by sorted hash, with the same count rule
        // applied first.
        return SequenceEqual(entityHashes, seedHashes, logMismatch, $"{nameof(ProtocolsPlateMaps)} vs {nameof(SeedProtocolsPlateMaps)}");
    }
    /// <summary>
    /// Plate map list, entity against seed, using the same null, count and sorted-hash rules.
    /// </summary>
    public static bool ComparePlateMapListWithSeeds(List<PlateMap>? entities, List<SeedPlateMap>? seeds, bool logMismatch)
    {
        if (entities == null && seeds == null)
        {
            return true;
        }

        if (entities == null || seeds == null)
        {
            return false;
        }

        if (entities.Count != seeds.Count)
        {
            return false;
        }

        List<SeedingHashExtensions.SeedingHashResult> entityHashes = entities.Select(pm => pm.SeedingHashWithValues()).ToList();
        List<SeedingHashExtensions.SeedingHashResult> seedHashes = seeds.Select(pm => pm.SeedingHashWithValues()).ToList();
        return SequenceEqual(entityHashes, seedHashes, logMismatch, $"{nameof(PlateMap)} vs {nameof(SeedPlateMap)}");
    }

    // Individual seed-to-seed comparison methods
    public static bool CompareSeedProtocols(SeedProtocol? seed1, SeedProtocol? seed2, bool logMismatch)
    {
        // Two absent seed protocols match; a single absent one does not.
        if (seed1 == null && seed2 == null)
        {
            return true;
        }

        if (seed1 == null || seed2 == null)
        {
            return false;
        }

        SeedingHashExtensions.SeedingHashResult hashWithValues1 = seed1.SeedingHashWithValues();
        SeedingHashExtensions.SeedingHashResult hashWithValues2 = seed2.SeedingHashWithValues();
        // Only the Hash strings decide the result; the Values lists come into play only for the
        // mismatch log.
        bool areEqual = hashWithValues1.Hash == hashWithValues2.Hash;
        if (!areEqual && logMismatch)
        {
            // nameof(SeedProtocol) labels the log, and Object1 and Object2 refer to seed1 and
            // seed2.
            LogDetailedMismatch(nameof(SeedProtocol), hashWithValues1.Values, hashWithValues2.Values);
        }

        return areEqual;
    }
    /// <summary>
    /// Single seed plate type comparison. The seed-with-dependencies check calls it with the plate
    /// types it found by id.
    /// </summary>
    public static bool CompareSeedPlateTypes(SeedPlateType? seed1, SeedPlateType? seed2, bool logMismatch)
    {
        if (seed1 == null && seed2 == null)
        {
            return true;
        }

        if (seed1 == null || seed2 == null)
        {
            return false;
        }

        SeedingHashExtensions.SeedingHashResult hashWithValues1 = seed1.SeedingHashWithValues();
        SeedingHashExtensions.SeedingHashResult hashWithValues2 = seed2.SeedingHashWithValues();
        // Two plate types with different ids can still match if their hashes, computed over
        // whatever fields SeedingHashWithValues covers, are equal.
        bool areEqual = hashWithValues1.Hash == hashWithValues2.Hash;
        if (!areEqual && logMismatch)
        {
            LogDetailedMismatch(nameof(SeedPlateType), hashWithValues1.Values, hashWithValues2.Values);
        }

        return areEqual;
    }

    // Individual Entity-to-Entity comparison methods (private - used by main comparison methods)
    private static bool ComparePlateTypes(PlateType? plateType1, PlateType? plateType2)
    {
        // Entity-to-entity helpers keep the same null rules but take no logMismatch flag.
        if (plateType1 == null && plateType2 == null)
        {
            return true;
        }

        if (plateType1 == null || plateType2 == null)
        {
            return false;
        }

        // There is no logging path, so a mismatch shows up only as false.
        return plateType1.SeedingHashWithValues().Hash == plateType2.SeedingHashWithValues().Hash;
    }
    private static bool ComparePlateMaps(PlateMap? plateMap1, PlateMap? plateMap2)
    {
        if (plateMap1 == null && plateMap2 == null)
        {
            return true;
        }

        if (plateMap1 == null || plateMap2 == null)
        {
            return false;
        }

        // Plate maps are compared by hash alone, with no logging.
        return plateMap1.SeedingHashWithValues().Hash == plateMap2.SeedingHashWithValues().Hash;
    }
    private static bool CompareOperationLists(List<Operation>? operations1, List<Operation>? operations2)
    {
        if (operations1 == null && operations2 == null)
        {
            return true;
        }

        if (operations1 == null || operations2 == null)
        {
            return false;
        }

        if (operations1.Count != operations2.Count)
        {
            return false;
        }

        List<SeedingHashExtensions.SeedingHashResult> hashes1 = operations1.Select(op => op.SeedingHashWithValues()).ToList();
        List<SeedingHashExtensions.SeedingHashResult> hashes2 = operations2.Select(op => op.SeedingHashWithValues()).ToList();
        // logMismatch is fixed to false, so entity-to-entity list mismatches are never logged.
        return SequenceEqual(hashes1, hashes2, false, nameof(Operation));
    }
    private static bool CompareCalculationLists(List<Calculation>? calculations1, List<Calculation>? calculations2)
    {
        if (calculations1 == null && calculations2 == null)
        {
            return true;
        }

        if (calculations1 == null || calculations2 == null)
        {
            return false;
        }

        if (calculations1.Count != calculations2.Count)
        {
            return false;
        }

        List<SeedingHashExtensions.SeedingHashResult> hashes1 = calculations1.Select(calc => calc.SeedingHashWithValues()).ToList();
        List<SeedingHashExtensions.SeedingHashResult> hashes2 = calculations2.Select(calc => calc.SeedingHashWithValues()).ToList();
        // Calculation lists match when their hash multisets agree under SequenceEqual's sorted
        // comparison.
        return SequenceEqual(hashes1, hashes2, false, nameof(Calculation));
    }
    private static bool CompareAutoExportLists(List<AutoExport>? autoExports1, List<AutoExport>? autoExports2)
    {
        if (autoExports1 == null && autoExports2 == null)
        {
            return true;
        }

        if (autoExports1 == null || autoExports2 == null)
        {
            return false;
        }

        if (autoExports1.Count != autoExports2.Count)
        {
            return false;
        }

        List<SeedingHashExtensions.SeedingHashResult> hashes1 = autoExports1.Select(ae => ae.SeedingHashWithValues()).ToList();
        List<SeedingHashExtensions.SeedingHashResult> hashes2 = autoExports2.Select(ae => ae.SeedingHashWithValues()).ToList();
        // Auto export lists follow the same count check, then sorted-hash comparison without
        // logging.
        return SequenceEqual(hashes1, hashes2, false, nameof(AutoExport));
    }
    private static bool CompareProtocolsPlateMapLists(List<ProtocolsPlateMaps>? protocolsPlateMaps1,
        List<ProtocolsPlateMaps>? protocolsPlateMaps2)
    {
        if (protocolsPlateMaps1 == null && protocolsPlateMaps2 == null)
        {
            return true;
        }

        if (protocolsPlateMaps1 == null || protocolsPlateMaps2 == null)
        {
            return false;
        }

        if (protocolsPlateMaps1.Count != protocolsPlateMaps2.Count)
        {
            return false;
        }

        List<SeedingHashExtensions.SeedingHashResult> hashes1 = protocolsPlateMaps1.Select(ppm => ppm.SeedingHashWithValues()).ToList();
        List<SeedingHashExtensions.SeedingHashResult> hashes2 = protocolsPlateMaps2.Select(ppm => ppm.SeedingHashWithValues()).ToList();
        // Protocol plate-map link lists are compared the same way, without logging.
        return SequenceEqual(hashes1, hashes2, false, nameof(ProtocolsPlateMaps));
    }

}
