/*
 * Fills the database from built-in seed lists and from the factory-preset protocol files under the
 * application folder. The three reference seeders insert only when their table is empty, so
 * repeated calls leave existing rows untouched. Protocol seeding runs in order: it clears
 * IsCurrent on protocols named as deprecated, matches each preset plate type to a database row or
 * inserts one and records its Guid through SetIds, then inserts any preset protocol whose current
 * database version does not match it and demotes the old version. Failures are logged per item,
 * and the change tracker is cleared so that a failed entity is not saved again by later calls.
 */
using Microsoft.EntityFrameworkCore;
using BRITELIX.DatabaseService.IRepository;
using BRITELIX.Entities;
using BRITELIX.Entities.DBMigrationContext;
using BRITELIX.Entities.SeedingData;
using BRITELIX.Entities.SeedingData.FactoryPresetProtocol;
using BRITELIX.ErrorLogger;
using System.Text.Json;

namespace BRITELIX.DatabaseService.Repository
{
    public class SeedingRepository : ISeedingRepository
    {
        /// <summary>
        /// The logger is static, so all repository instances log through the same
        /// LoggingProvider.Instance.
        /// </summary>
        private static readonly ILoggingProvider _logger = LoggingProvider.Instance;
        private readonly ProtocolDBContext _context;

        public SeedingRepository(ProtocolDBContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns true both when mirrors already exist and when the seed insert wrote at least one
        /// row; an empty seed list on an empty table gives false.
        /// </summary>
        public async Task<bool> SeedMirrorData()
        {
            if (_context.mirror.Any())
            {
                return true;
            }
            List<Mirror> mirrors = MirrorsSeedData.Seeds();
            await _context.mirror.AddRangeAsync(mirrors);
            return await _context.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// Follows the same empty-table check and return rule as SeedMirrorData.
        /// </summary>
        public async Task<bool> SeedOpticalFilterData()
        {
            if (_context.optical_filter.Any())
            {
                return true;
            }
            List<OpticalFilter> opticalFilters = OpticalFilterSeedData.Seeds();
            await _context.optical_filter.AddRangeAsync(opticalFilters);
            return await _context.SaveChangesAsync() > 0;
        }

        public async Task<bool> SeedPlateTypesData()
        {
            if (_context.plate_type.Any())
            {
                return true;
            }
            List<PlateType> plateTypes = PlateTypesSeedData.Seeds();
            await _context.plate_type.AddRangeAsync(plateTypes);
            return await _context.SaveChangesAsync() > 0;
        }

        public async Task<bool> SeedProtocolData()
        {
            // Holds the sum of rows written by every SaveChangesAsync call below; the method's
            // result only reports whether this ended above zero.
            int changes = 0;

            // 1. Load factory-preset data from the preset folder
            var factoryPresetProtocolsSeedData = await FactoryPresetProtocolsSeedData.LoadFromFolderAsync(
                Path.Combine(AppContext.BaseDirectory, "FactoryPreset", "Protocols"));

            // 2. Deprecate all deprecated protocols still marked as IsCurrent in the DB.
            try
            {
                // Counts the demotions so SaveChangesAsync runs only when something changed. Only
                // the first current row for each deprecated name is loaded and demoted.
                int countDeprecated = 0;
                foreach (string deprecated_protocol in factoryPresetProtocolsSeedData.deprecated_protocols)
                {
                    var dp = await _context.protocol.FirstOrDefaultAsync(dp => dp.Name == deprecated_protocol && dp.IsCurrent);
                    if (dp != null)
                    {
                        dp.IsCurrent = false;
                        countDeprecated++;
                    }
                }
                if (countDeprecated > 0)
                {
                    changes += await _context.SaveChangesAsync();
                }
            }
            catch (Exception e)
            {
                _logger.Error($"SeedProtocolData: Exception {e} trying to deprecate protocols.");
            }

            // 3. Match every PlateType from the factory preset data with its equivalent in the DB.
            foreach (SeedPlateType plateType in factoryPresetProtocolsSeedData.plate_type)
            {
                // Find matching PlateType in the DB
                bool addPlateType = false;
                // Every row that shares the preset's name is a candidate, and the full comparison
                // below picks the one whose details match.
                var seedDBPlateTypes = _context.plate_type.Where(pt => pt.Name == plateType.name);
                if (seedDBPlateTypes == null || !seedDBPlateTypes.Any())
                {
                    _logger.Error($"SeedProtocolData: Could not find PlateType with name {plateType.name} in the DB ?!, will add a new one.");
                    addPlateType = true;
                }
                else
                {
                    // ToList runs the query first, so the comparison runs in memory instead of
                    // being translated to SQL.
                    PlateType? seedDBPlateType = seedDBPlateTypes
                        .ToList()
                        .FirstOrDefault(pt => ProtocolComparisons.ComparePlateTypeWithSeed(pt, plateType, false));

                    if (seedDBPlateType == null)
                    {
                        _logger.Warning($"SeedProtocolData: Could not find matching PlateType with name {plateType.name} in the DB, will add new one.");
                        addPlateType = true;
                    }
                    else
                    {
                        // Records the database Guid under the preset plate type id through SetIds.
                        // This happens before GetAllSeedProtocols builds the protocol list below.
                        factoryPresetProtocolsSeedData.SetIds(key: plateType.id, value: seedDBPlateType.Guid.ToString());
                    }
                }

                if (addPlateType)
                {
                    try
                    {
                        PlateType templateEntity = plateType.ToEntity();
                        await _context.plate_type.AddAsync(templateEntity);
                        // The plate type is saved at once so that templateEntity.Guid holds its
                        // stored value before SetIds records it. If zero rows are written, the
                        // recording is skipped.
                        int rA = await _context.SaveChangesAsync();
                        changes += rA;
                        if (rA == 0)
                        {
                            _logger.Error($"SeedProtocolData: Could not add PlateType with name {plateType.name} in the DB ?!");
                            continue;
                        }
                        factoryPresetProtocolsSeedData.SetIds(key: plateType.id, value: templateEntity.Guid.ToString());
                    }
                    catch (Exception e)
                    {
                        _logger.Error($"SeedProtocolData: Exception {e} trying to add PlateType with name {plateType.name} in the DB ?!");
                        // Detaches the failed plate type so later SaveChangesAsync calls do not
                        // try to insert it again.
                        _context.ChangeTracker.Clear();
                    }
                }
            }

            // 4. Parse all Protocol from the factory preset data and check if the current protocol in the factory preset data is present.
            //    If not - save it to the database.
            List<SeedProtocol> seedProtocols = factoryPresetProtocolsSeedData.GetAllSeedProtocols();
            foreach (SeedProtocol seedProtocol in seedProtocols)
            {
                try
                {
                    // Loads the current version with its plate maps, sample groups, operations and
                    // their children, calculations and auto exports so the comparison can see the
                    // whole protocol. The filtered Include leaves out join rows that have no plate
                    // map.
                    Protocol? dbProtocolWithNameAndCurrent = await _context.protocol
                            .Include(p => p.ProtocolsPlateMaps.Where(pm => pm.PlateMap != null))
                            .ThenInclude(pm => pm.PlateMap)
                            .ThenInclude(pm => pm.DefinedSampleGroups)
                            .Include(p => p.Operations)
                            .ThenInclude(o => o.Children)
                            .Include(c => c.Calculations)
                            .Include(a => a.AutoExports)
                            .FirstOrDefaultAsync(p => p.Name == seedProtocol.name && p.IsCurrent);

                    // Hack to match the PlateMap with the protocol in FullProtocol
                    if (dbProtocolWithNameAndCurrent != null)
                    {
                        // sets the protocol's platemap for matching

                        dbProtocolWithNameAndCurrent.PlateMap = dbProtocolWithNameAndCurrent.ProtocolsPlateMaps?.FirstOrDefault()?.PlateMap;
                        // Throwing sends control to this protocol's catch block, so the protocol
                        // is logged and skipped while the remaining presets still seed.
                        if (dbProtocolWithNameAndCurrent.PlateMap == null)
                        {
                            throw new Exception($"SeedProtocolData: Could not find PlateMap for protocol {seedProtocol.name} in the DB ?!");
                        }
                        // Maps the preset protocol id to the id of the existing database row.
                        factoryPresetProtocolsSeedData.SetIds(key: seedProtocol.id,
                                                     value: dbProtocolWithNameAndCurrent.Id.ToString());
                    }

                    // The preset's plate_type must equal a stored plate type Guid as text;
                    // otherwise the protocol is skipped with a logged error.
                    if (await _context.plate_type.Where(pt => pt.Guid.ToString() == seedProtocol.plate_type)
                        .FirstOrDefaultAsync() == null)
                    {
                        throw new Exception($"SeedProtocolData: Could not find matching PlateType with id {seedProtocol.plate_type} in the DB ?!");
                    }

                    bool deep_checked = false;
                    bool match = ProtocolComparisons.CompareProtocolEntityWithSeedData(dbProtocolWithNameAndCurrent,
                                                                    seedProtocol, deep_checked);
                    // A matching current version already exists, so nothing is written for this
                    // preset.
                    if (match) continue;

                    Protocol saveProtocol = seedProtocol.ToEntity();

                    // The old row stays tracked, so its demotion is saved in the same
                    // SaveChangesAsync call as the insert of the new version. If that save throws,
                    // both changes are discarded and the old version stays current.
                    if (dbProtocolWithNameAndCurrent != null)
                    {
                        dbProtocolWithNameAndCurrent.IsCurrent = false;
                    }
                    saveProtocol.IsCurrent = true;
                    if (saveProtocol.PlateMap != null)
                    {
                        await _context.plate_map.AddAsync(saveProtocol.PlateMap);
                    }
                    await _context.protocol.AddAsync(saveProtocol);
                    changes += await _context.SaveChangesAsync();
                }
                catch (Exception e)
                {
                    _logger.Error($"SeedProtocolData: Exception {e} trying to seed protocol {seedProtocol.name}.");
                    // Detaches everything still tracked, including an old version that was demoted
                    // but not saved, so the next preset starts with an empty tracker.
                    _context.ChangeTracker.Clear();
                }
            }

            return (changes > 0);
        }
    }
}
