using BRITELIX.ErrorLogger;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRITELIX.Entities.SeedingData.FactoryPresetProtocol
{
    public static class DataMerger
    {
        //First Merge File (Takes the result of an already merged Factory Preset Protocols Seed Data, and merges it in with another seed data.)
        public static void MergeFactoryPresetData(FactoryPresetProtocolsSeedData target, FactoryPresetProtocolsSeedData source, ILoggingProvider logger)
        {
            //We have only factory presets at the root outside of services. 
            //And we do not currently have any services loaded in the Factory Preset data. So if we find that Protocol list is empty, we will skip as we only need data from there.
            if (source.protocol.Count == 0)
            {
                return;
            }

            foreach (var s in source.deprecated_protocols)
            {
                if (!target.deprecated_protocols.Contains(s))
                {
                    target.deprecated_protocols.Add(s);
                }
            }

            //A protocol file has the following root level structures:
            //plate_map -> sample_group
            //plate_type
            //operation
            //calculation
            //auto_export
            //protocol -> parent

            //Check for duplicate protocols, and only copy the non-duplicates
            foreach (var protocol in source.protocol)
            {
                var existing = target.protocol.FirstOrDefault(p => p.name.Equals(protocol.name));
                if (existing == null)
                {
                    target.protocol.Add(protocol);
                    CascadeProtocolDependencies(target, source, protocol);
                }
            }
        }

        private static void CascadeProtocolDependencies(FactoryPresetProtocolsSeedData target, FactoryPresetProtocolsSeedData source, SeedProtocol protocol)
        {
            // Find associated plate type
            if (protocol.plate_type != null)
            {
                var associatedPlateType = source.plate_type
                    .FirstOrDefault(pt => pt.id.Equals(protocol.plate_type));
                if (associatedPlateType != null)
                {
                    var existingPlateType = target.plate_type
                        .FirstOrDefault(pt => pt.id.Equals(associatedPlateType.id));
                    if (existingPlateType == null)
                    {
                        target.plate_type.Add(associatedPlateType);
                    }
                }
            }

            // Find protocols_plate_maps
            var associatedProtoPlateMaps = source.protocols_plate_maps
                .Where(pp => pp.protocol_id.Equals(protocol.id) && pp.protocol_version.Equals(protocol.version));
            foreach (var protocolPlateMaps in associatedProtoPlateMaps)
            {
                target.protocols_plate_maps.Add(protocolPlateMaps);

                // Skip plate_maps (and their sample_groups) already present in the target
                if (target.plate_map.Any(pm => pm.id.Equals(protocolPlateMaps.plate_map_id)))
                {
                    continue;
                }

                // Find plate_maps
                var associatedPlateMaps = source.plate_map
                    .Where(pm => pm.id.Equals(protocolPlateMaps.plate_map_id)).ToList();
                target.plate_map.AddRange(associatedPlateMaps);

                // Find sample_groups
                var associatedSampleGroups = source.sample_group
                    .Where(sg => sg.plate_map_id?.Equals(protocolPlateMaps.plate_map_id) ?? false);
                target.sample_group.AddRange(associatedSampleGroups);
            }
            
            // Find calculations
            var associatedCalculations = source.calculation
                .Where(calc => calc.protocol_id != null && calc.protocol_id.Equals(protocol.id) &&
                               calc.protocol_version != null && calc.protocol_version.Equals(protocol.version));

            target.calculation.AddRange(associatedCalculations);

            // Find operations
            var associatedOperations = source.operation
                .Where(op => op.protocol_id != null && op.protocol_id.Equals(protocol.id) &&
                             op.protocol_version != null && op.protocol_version.Equals(protocol.version))
                .ToList();
            associatedOperations.ForEach(op =>
            {
                var children = source.operation
                    .Where(o => op.id == o.parent_id).ToList();

                if (children.Count > 0)
                {
                    op.children = children;
                }

            });
            target.operation.AddRange(associatedOperations);

            // Find auto_exports
            var associatedAutoExports = source.auto_export
                .Where(ae => ae.protocol_id != null && ae.protocol_id.Equals(protocol.id) && ae.protocol_version != null && ae.protocol_version.Equals(protocol.version));

            target.auto_export.AddRange(associatedAutoExports);
        }
    }
}
