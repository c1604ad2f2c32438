/*
 * Converts the string-based seed records into entity objects, with one ToEntity overload per seed
 * type. Text ids go through Guid.Parse and enum text through EnumHelper.ParseEnum or
 * ParseEnumNullable, so malformed input surfaces as an exception rather than as a default value.
 * The protocol mapper converts a whole tree by calling the plate map, protocols-plate-maps,
 * operation, calculation and auto-export mappers on its nested data, and the operation mapper
 * recurses into its children. Audit fields are copied across unchanged.
 */
using BRITELIX.Entities.EnumTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRITELIX.Entities.SeedingData.FactoryPresetProtocol
{
	public static class EntityMappers
	{
		public static Protocol ToEntity(this SeedProtocol seed)
		{
			// Id, Version and PlateTypeId are parsed without a null check, so a protocol must
			// carry all three. Each nested collection stays null when the seed's is null;
			// otherwise it is mapped element by element into a new list, so null and empty stay
			// distinguishable.
			var entity = new Protocol
			{
				Id = Guid.Parse(seed.id),
				Version = Guid.Parse(seed.version),
				Name = seed.name,
				Description = seed.description,
				IsCurrent = seed.is_current,
				PlateFormat = seed.plate_format,
				CreatedBy = seed.created_by,
				CreatedAt = seed.created_at,
				LastModifiedBy = seed.last_modified_by,
				LastModifiedAt = seed.last_modified_at,
				DeletedAt = seed.deleted_at,
				DeletedBy = seed.deleted_by,
				PlateTypeId = Guid.Parse(seed.plate_type),
				IsFactoryPreset = seed.is_factory_preset,

				ProtocolsPlateMaps = seed.ProtocolsPlateMaps == null ? null :
					[.. seed.ProtocolsPlateMaps.Select(ppm => ppm.ToEntity())],
				PlateMap = seed.PlateMap == null ? null : seed.PlateMap.ToEntity(),
				Operations = seed.Operations == null ? null :
					[.. seed.Operations.Select(op => op.ToEntity())],
				Calculations = seed.Calculations == null ? null :
					[.. seed.Calculations.Select(calc => calc.ToEntity())],
				AutoExports = seed.AutoExports == null ? null :
					[.. seed.AutoExports.Select(auto => auto.ToEntity())]
			};

            // Sample groups are attached here because the plate map mapper only fills Map. They
            // come from the seed plate map's DefinedSampleGroups through the SeedSampleGroup
            // overload, and a null list stays null.
            if (entity.PlateMap != null)
            {
                entity.PlateMap.PlateType = null;
                entity.PlateMap.DefinedSampleGroups = seed.PlateMap?.DefinedSampleGroups == null ? null : [.. seed.PlateMap.DefinedSampleGroups.Select(sg => sg.ToEntity())];
            }
            return entity;
		}

		/// <summary>
		/// Top and bottom well shape and bottom transparency use ParseEnum, so an empty value
		/// throws ArgumentException. Plate color uses ParseEnumNullable, so an empty value gives
		/// null.
		/// </summary>
		public static PlateType ToEntity(this SeedPlateType seed)
		{
			return new PlateType
			{
                Guid = Guid.Parse(seed.id),
				Name = seed.name,
				IsFactoryPreset = seed.is_factory_preset,
				IsServiceType = seed.is_service_type,
				WellsX = seed.wellsX,
				WellsY = seed.wellsY,
				WellShapeTop = EnumHelper.ParseEnum<WellShapeTop>(seed.well_shape_top),
				WellShapeBottom = EnumHelper.ParseEnum<WellShapeBottom>(seed.well_shape_bottom),
				WellSpacing = seed.well_spacing,
				WellVolume = seed.well_volume,
				CornerWell1X = seed.corner_well_1X,
				CornerWell1Y = seed.corner_well_1Y,
				CornerWell2X = seed.corner_well_2X,
				CornerWell2Y = seed.corner_well_2Y,
				CornerWell3X = seed.corner_well_3X,
				CornerWell3Y = seed.corner_well_3Y,
				CornerWell4X = seed.corner_well_4X,
				CornerWell4Y = seed.corner_well_4Y,
				Height = seed.height,
				WellDepth = seed.well_depth,
				FlangeHeight = seed.flange_height,
				WellDiameterTop = seed.well_diameter_top,
				WellDiameterBottom = seed.well_diameter_bottom,
				IsProtrusionVisible = seed.is_protrusion_visible,
                PlateColor = EnumHelper.ParseEnumNullable<PlateColor>(seed.plate_color),
                CreatedBy = seed.created_by,
                CreatedAt = seed.created_at,
                LastModifiedBy = seed.last_modified_by,
                LastModifiedAt = seed.last_modified_at,
                BottomTransparency = EnumHelper.ParseEnum<PlateBottomTransparency>(seed.bottom_transparency)
			};
		}

		/// <summary>
		/// A join row linking a protocol version to a plate map; all three ids are required and
		/// parsed.
		/// </summary>
		public static ProtocolsPlateMaps ToEntity(this SeedProtocolsPlateMaps seed)
		{
			return new ProtocolsPlateMaps
			{
				ProtocolId = Guid.Parse(seed.protocol_id),
				ProtocolVersion = Guid.Parse(seed.protocol_version),
				PlateMapId = Guid.Parse(seed.plate_map_id),
			};
		}

		/// <summary>
		/// seed.target_format and seed.map are dereferenced directly, so both must be present. Each
		/// map entry keeps its key, and its value becomes a SampleGroup through
		/// ToSampleGroupEntity. Only PlateTypeId is set; the PlateType navigation is left null.
		/// </summary>
		public static PlateMap ToEntity(this SeedPlateMap seed)
		{
			return new PlateMap
			{
				Id = Guid.Parse(seed.id),
				Name = seed.name,
				Description = seed.description,
				TargetFormat = new WellCoordinates { row = seed.target_format.row, column = seed.target_format.column },
				Map = [.. seed.map.Select(entry => new KeyValuePair<string, SampleGroup>(
					entry.key,
					entry.value.ToSampleGroupEntity()
				))],
				CreatedBy = seed.created_by,
				CreatedAt = seed.created_at,
				LastModifiedBy = seed.last_modified_by,
				LastModifiedAt = seed.last_modified_at,
				PlateTypeId = Guid.Parse(seed.plate_type_id),
                PlateType = null
			};
		}

		/// <summary>
		/// Handles the camelCase sample group shape that is embedded in a plate map entry. Unlike
		/// the SeedSampleGroup overload, it sets no PlateMapId.
		/// </summary>
		public static SampleGroup ToSampleGroupEntity(this SeedSampleGroupValue seed)
		{
			return new SampleGroup
			{
				Id = Guid.Parse(seed.id),
				Type = EnumHelper.ParseEnum<SampleType>(seed.type),
				Color = seed.color,
				Label = seed.label,
				Prefix = seed.prefix,
				CanIndex = seed.canIndex,
				IsIndexed = seed.isIndexed,
				SampleIndex = seed.sampleIndex,
				IsPredefined = seed.isPredefined,
				Concentration = seed.concentration,
				ConcentrationUnits = EnumHelper.ParseEnumNullable<ConcentrationUnit>(seed.concentrationUnits),
			};
		}

        /// <summary>
        /// Handles a standalone sample group with snake_case fields. plate_map_id is optional: a
        /// null or empty value gives a null PlateMapId, and anything else must be a valid Guid.
        /// </summary>
        public static SampleGroup ToEntity(this SeedSampleGroup seed)
        {
            return new SampleGroup
            {
                Id = Guid.Parse(seed.id),
                Type = EnumHelper.ParseEnum<SampleType>(seed.type),
                Color = seed.color,
                Label = seed.label,
                Prefix = seed.prefix,
                CanIndex = seed.can_index,
                IsIndexed = seed.is_indexed,
                SampleIndex = seed.sample_index,
                IsPredefined = seed.is_predefined,
                Concentration = seed.concentration,
                ConcentrationUnits = EnumHelper.ParseEnumNullable<ConcentrationUnit>(seed.concentration_units),
                PlateMapId = !string.IsNullOrEmpty(seed.plate_map_id) ? Guid.Parse(seed.plate_map_id) : (Guid?)null,
            };
        }

        /// <summary>
        /// The protocol link is optional. For example, protocol_id "" yields ProtocolId null, while
        /// a Guid string is parsed. Parameters and attributes are assigned directly without
        /// conversion.
        /// </summary>
        public static Calculation ToEntity(this SeedCalculation seed)
		{
			return new Calculation
			{
				Id = Guid.Parse(seed.id),
				Type = EnumHelper.ParseEnum<CalculationType>(seed.type),
				Ordinal = seed.ordinal,
				DisplayName = seed.display_name,
				ProtocolId = !string.IsNullOrEmpty(seed.protocol_id) ? Guid.Parse(seed.protocol_id) : (Guid?)null,
				ProtocolVersion = !string.IsNullOrEmpty(seed.protocol_version) ? Guid.Parse(seed.protocol_version) : (Guid?)null,
				Parameters = seed.parameters,
				Attributes = seed.attributes,
				CreatedBy = seed.created_by,
				CreatedAt = seed.created_at,
				LastModifiedBy = seed.last_modified_by,
				LastModifiedAt = seed.last_modified_at
			};
		}

		/// <summary>
		/// Id and ParentId are taken as they are, without Guid parsing. Children are mapped by
		/// calling this same method on each child, so nested operations such as those DataMerger
		/// attaches are converted at every depth. A null child list stays null.
		/// </summary>
		public static Operation ToEntity(this SeedOperation seed)
		{
			return new Operation
			{
				Id = seed.id,
				Type = EnumHelper.ParseEnum<OperationType>(seed.type),
				Ordinal = seed.ordinal,
				Name = seed.name,
				DisplayName = seed.display_name,
				ProtocolId = !string.IsNullOrEmpty(seed.protocol_id) ? Guid.Parse(seed.protocol_id) : (Guid?)null,
				ProtocolVersion = !string.IsNullOrEmpty(seed.protocol_version) ? Guid.Parse(seed.protocol_version) : (Guid?)null,
				Attributes = seed.attributes,
                ParentId = seed.parent_id,
                CreatedBy = seed.created_by,
                CreatedAt = seed.created_at,
                LastModifiedBy = seed.last_modified_by,
                LastModifiedAt = seed.last_modified_at,
				Children = seed.children?.Select(child => child.ToEntity()).ToList(),
			};
		}

		/// <summary>
		/// filename_parameters is enumerated without a null check, and every entry must parse
		/// through ParseEnum. Text like run_date can still reach RunDate through EnumHelper's
		/// transform step. Delimiter is optional and becomes null when empty.
		/// </summary>
		public static AutoExport ToEntity(this SeedAutoExport seed)
		{
			return new AutoExport
			{
				Id = Guid.Parse(seed.id),
				Type = EnumHelper.ParseEnum<ExportType>(seed.type),
				Filename = seed.filename,
                FilenameParameters =[..seed.filename_parameters.Select(fp => EnumHelper.ParseEnum<FileParameters>(fp))],
				LayoutType = EnumHelper.ParseEnum<ExportLayoutType>(seed.layout_type), 
				Format = EnumHelper.ParseEnum<ExportFormat>(seed.format),
				Delimiter = EnumHelper.ParseEnumNullable<Delimiter>(seed.delimiter),
				ProtocolId = !string.IsNullOrEmpty(seed.protocol_id) ? Guid.Parse(seed.protocol_id) : (Guid?)null,
				ProtocolVersion = !string.IsNullOrEmpty(seed.protocol_version) ? Guid.Parse(seed.protocol_version) : (Guid?)null,
                CreatedBy = seed.created_by,
                CreatedAt = seed.created_at,
                LastModifiedBy = seed.last_modified_by,
                LastModifiedAt = seed.last_modified_at,
			};
		}
	}
}
