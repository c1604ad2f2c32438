using BRITELIX.ErrorLogger;
using System.Text.Json;

namespace BRITELIX.Entities.SeedingData.FactoryPresetProtocol;

/// <summary>
/// Factory-preset protocols as read from the JSON files of the FactoryPreset/Protocols folder.
/// The lists are named like the DB tables; ids are the ids of the seed files until SetIds replaces them by DB ids.
/// </summary>
public class FactoryPresetProtocolsSeedData
{
    private static readonly ILoggingProvider _logger = LoggingProvider.Instance;

    public List<SeedPlateType> plate_type { get; set; } = [];
    public List<SeedProtocol> protocol { get; set; } = [];
    public List<SeedOperation> operation { get; set; } = [];
    public List<SeedCalculation> calculation { get; set; } = [];
    public List<SeedAutoExport> auto_export { get; set; } = [];
    public List<SeedPlateMap> plate_map { get; set; } = [];
    public List<SeedSampleGroup> sample_group { get; set; } = [];
    public List<SeedProtocolsPlateMaps> protocols_plate_maps { get; set; } = [];
    public List<string> deprecated_protocols { get; set; } = [];

    /// <summary>
    /// Reads every *.json file of the folder (and its sub folders) and merges them into one seed data set.
    /// </summary>
    public static async Task<FactoryPresetProtocolsSeedData> LoadFromFolderAsync(string folder)
    {
        var result = new FactoryPresetProtocolsSeedData();
        if (!Directory.Exists(folder))
        {
            _logger.Warning($"LoadFromFolderAsync: factory preset folder {folder} does not exist.");
            return result;
        }

        foreach (string file in Directory.GetFiles(folder, "*.json", SearchOption.AllDirectories).Order(StringComparer.Ordinal))
        {
            try
            {
                await using FileStream stream = File.OpenRead(file);
                var source = await JsonSerializer.DeserializeAsync<FactoryPresetProtocolsSeedData>(stream);
                if (source != null)
                {
                    DataMerger.MergeFactoryPresetData(result, source, _logger);
                }
            }
            catch (Exception e)
            {
                _logger.Error($"LoadFromFolderAsync: Exception {e} reading factory preset file {file}.");
            }
        }

        return result;
    }

    /// <summary>
    /// Replaces the seed id <paramref name="key"/> by the DB id <paramref name="value"/> in all rows that hold or reference it.
    /// </summary>
    public void SetIds(string key, string value)
    {
        string Swap(string id) => id == key ? value : id;
        string? SwapNullable(string? id) => id == key ? value : id;

        plate_type.ForEach(pt => pt.id = Swap(pt.id));
        protocol.ForEach(p =>
        {
            p.id = Swap(p.id);
            p.plate_type = Swap(p.plate_type);
        });
        operation.ForEach(o => o.protocol_id = SwapNullable(o.protocol_id));
        calculation.ForEach(c => c.protocol_id = SwapNullable(c.protocol_id));
        auto_export.ForEach(a => a.protocol_id = SwapNullable(a.protocol_id));
        plate_map.ForEach(pm =>
        {
            pm.id = Swap(pm.id);
            pm.plate_type_id = Swap(pm.plate_type_id);
        });
        sample_group.ForEach(sg => sg.plate_map_id = SwapNullable(sg.plate_map_id));
        protocols_plate_maps.ForEach(ppm =>
        {
            ppm.protocol_id = Swap(ppm.protocol_id);
            ppm.plate_map_id = Swap(ppm.plate_map_id);
        });
    }

    /// <summary>
    /// Returns the protocols with their plate type, plate map (with sample groups), operations (top level, with children),
    /// calculations and auto exports attached.
    /// </summary>
    public List<SeedProtocol> GetAllSeedProtocols()
    {
        foreach (SeedProtocol p in protocol)
        {
            p.PlateType = plate_type.FirstOrDefault(pt => pt.id == p.plate_type)!;
            p.ProtocolsPlateMaps = protocols_plate_maps
                .Where(ppm => ppm.protocol_id == p.id && ppm.protocol_version == p.version).ToList();
            string? plateMapId = p.ProtocolsPlateMaps.FirstOrDefault()?.plate_map_id;
            p.PlateMap = plate_map.FirstOrDefault(pm => pm.id == plateMapId)!;
            if (p.PlateMap != null)
            {
                p.PlateMap.DefinedSampleGroups = sample_group.Where(sg => sg.plate_map_id == p.PlateMap.id).ToList();
            }

            List<SeedOperation> operations = operation
                .Where(o => o.protocol_id == p.id && o.protocol_version == p.version).ToList();
            operations.ForEach(o =>
            {
                List<SeedOperation> children = operation.Where(c => c.parent_id == o.id).ToList();
                o.children = children.Count > 0 ? children : null;
            });
            p.Operations = operations.Where(o => o.parent_id == null).ToList();
            p.Calculations = calculation
                .Where(c => c.protocol_id == p.id && c.protocol_version == p.version).ToList();
            p.AutoExports = auto_export
                .Where(a => a.protocol_id == p.id && a.protocol_version == p.version).ToList();
        }

        return protocol;
    }
}
