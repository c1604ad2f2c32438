/*
 * Registers the AutoMapper type maps for the entity and DTO model, all inside one Profile
 * constructor. Incoming DTOs whose members are PartialType wrappers are unwrapped through .Value
 * or through the converters at the top, with request date strings passed through ConvertToUtcDate.
 * Outgoing maps turn entity dates back into strings with ConvertToISO. Same-type maps combined
 * with AfterMap calls copy nested objects into existing destination instances. Navigation
 * collections and parent/child links are ignored by these maps, so related entities are never
 * built by mapping.
 */
using AutoMapper;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.Dtos.Exports;
using BRITELIX.Entities.Dtos.MeasurementSequence;
using BRITELIX.Entities.Dtos.Optics;
using BRITELIX.Entities.Dtos.Pagination;
using BRITELIX.Entities.Dtos.PyReaderResponses.Cubic4PL5PL;
using BRITELIX.Entities.Dtos.PyReaderResponses.LinearRegression;
using BRITELIX.Entities.HelperClasses;
using System.Linq.Expressions;

namespace BRITELIX.Entities.AutoMapper
{
    /// <summary>
    /// AutoMapper Profile holding every type map for the entities project; it has no state beyond
    /// the maps registered in its constructor.
    /// </summary>
    public class ProfileMapping : Profile
    {
        
        /// <summary>
        /// Each CreateMap call adds a configuration entry to the profile, so a map only takes
        /// effect once the profile is added to a MapperConfiguration.
        /// </summary>
        public ProfileMapping()
        {
            // AutoMapper for Partial Types
            CreateMap<PartialType<string?>, string>().ConvertUsing(new OptionalStringConverter());
            // Partial wrappers of nullable Guid collapse to a non-nullable Guid through a custom
            // converter, so any destination Guid member fed from a PartialType goes through this
            // converter.
            CreateMap<PartialType<Guid?>, Guid>().ConvertUsing(new OptionalGuidConverter());
            CreateMap<PartialType<DateTime?>, DateTime?>().ConvertUsing(new OptionalDateTimeConverter());
            // Int and double wrappers have no converter and are left to AutoMapper's default
            // member matching.
            CreateMap<PartialType<int?>, int?>();
            CreateMap<PartialType<double?>, double?>();
            // A wrapper around a plain string can also become a nullable DateTime, which covers
            // date fields that arrive as text.
            CreateMap<PartialType<string>, DateTime?>().ConvertUsing(new OptionStringtoDateConverter());


            #region Protocols

            // A same-type map lets one Protocol instance be copied onto another.
            CreateMap<Protocol, Protocol>();

            // Both dates are read from the wrappers' Value and normalised with ConvertToUtcDate.
            // Operations, Calculations, plate-map links, auto-exports and the plate map are
            // ignored, so mapping a ProtocolDto fills only the protocol's own columns and never
            // replaces related collections.
            CreateMap<ProtocolDto, Protocol>()
                .IgnoreAllNotPresentUnmapped()
                // Map Nullable properties according the partial types retrieved from the JSON
                .ForMember(dest => dest.CreatedAt, opt => opt.MapFrom(src => HelperFunctions.ConvertToUtcDate(src.CreatedAt.Value)))
                .ForMember(dest => dest.LastModifiedAt, opt => opt.MapFrom(src => HelperFunctions.ConvertToUtcDate(src.LastModifiedAt.Value)))
                .ForMember(dest => dest.Operations, opt => opt.Ignore())
                .ForMember(dest => dest.Calculations, opt => opt.Ignore())
                .ForMember(dest => dest.ProtocolsPlateMaps, opt => opt.Ignore())
                .ForMember(dest => dest.PlateType, opt => opt.MapFrom(ps => ps.PlateType.Value))
                .ForMember(dest => dest.AutoExports, opt => opt.Ignore())
                .ForMember(dest => dest.PlateMap, opt => opt.Ignore())
                ;

         

            #endregion

            #region PlateMap
            // Only the foreign key is set, never the PlateType navigation. For example, a wrapper
            // whose Value is a plate type with Guid g gives PlateTypeId = g, and a null Value
            // gives PlateTypeId = null, because of the explicit cast to Guid?.
            CreateMap<PlateMapDto, PlateMap>()
                .IgnoreAllNotPresentUnmapped()
                .ForMember(dest => dest.ProtocolsPlateMaps, opt => opt.Ignore())
                .ForMember(dest => dest.Map, opt => opt.MapFrom(ps => ps.Map.Value))
                .ForMember(dest => dest.PlateType, opt => opt.Ignore())
                .ForMember(dest => dest.PlateTypeId, opt => opt.MapFrom(ps => ps.PlateType.Value == null ? null : (Guid?)ps.PlateType.Value.Guid))
                .ForMember(dest => dest.DefinedSampleGroups, opt => opt.MapFrom(ps => ps.DefinedSampleGroups.Value))
               ;
            #endregion

            #region SampleGroups
            // Concentration and its units are unwrapped from their PartialType members before
            // assignment.
            CreateMap<SampleGroupDto, SampleGroup>()
                .IgnoreAllNotPresentUnmapped()
                .ForMember(dest => dest.Concentration, opt => opt.MapFrom(src => src.Concentration.Value))
                .ForMember(dest => dest.ConcentrationUnits, opt => opt.MapFrom(src => src.ConcentrationUnits.Value));
            #endregion

            #region PlateType

            // Dates are normalised to UTC as for protocols, and the Protocols back-reference is
            // ignored so a plate type update never touches the protocols that use it.
            CreateMap<PlateTypeDto, PlateType>()
                .IgnoreAllNotPresentUnmapped()
                .ForMember(dest => dest.CreatedAt, opt => opt.MapFrom(src => HelperFunctions.ConvertToUtcDate(src.CreatedAt.Value)))
                .ForMember(dest => dest.LastModifiedAt, opt => opt.MapFrom(src => HelperFunctions.ConvertToUtcDate(src.LastModifiedAt.Value)))
                .ForMember(dest => dest.Protocols, opt => opt.Ignore())
                .ForMember(dest => dest.IsProtrusionVisible, opt => opt.MapFrom(src => src.IsProtrusionVisible.Value))
                .ForMember(dest => dest.PlateColor, opt => opt.MapFrom(src => src.PlateColor.Value))
              ;
            #endregion

            #region AutoExport

            // Delimiter is the only member here that needs explicit unwrapping.
            CreateMap<AutoExportDto, AutoExport>()
                .IgnoreAllNotPresentUnmapped()
                 .ForMember(dest => dest.Delimiter, opt => opt.MapFrom(src => src.Delimiter.Value));
            #endregion

            #region MesurementSequence

            // ParentId is copied as a plain value, while Parent, Children and Attributes are
            // ignored, so the operation tree and its attributes are never rebuilt through this
            // map.
            CreateMap<OperationDto, Operation>()
                .IgnoreAllNotPresentUnmapped()
                .ForMember(dest => dest.ParentId, opt => opt.MapFrom(src => src.ParentId.Value))
                .ForMember(dest => dest.Attributes, opt => opt.Ignore())
                .ForMember(dest => dest.Parent, opt => opt.Ignore())
                .ForMember(dest => dest.Children, opt => opt.Ignore())
                ;
            #endregion

            #region Calculations

            // Attributes are ignored in this direction and in the reverse map further down.
            CreateMap<CalculationDto, Calculation>()
                .IgnoreAllNotPresentUnmapped()
                .ForMember(dest => dest.Attributes, opt => opt.Ignore())
                ;

            #endregion

            #region Screen

            // DTOS

            CreateMap<PlateMeasurementDto,OperationResults>();
            // Two source types feed WellMeasurement: the plain DTO here and OperationResultDto
            // below.
            CreateMap<WellMeasurementDto, WellMeasurement>();

            CreateMap<OperationResultDto, WellMeasurement>();
            // The semaphore's WellScanX and WellScanY are renamed to ScanX and ScanY; every other
            // member is matched by name.
            CreateMap<WellResultsSemaphore, OperationResultDto>()
                .ForMember(dest => dest.ScanX, opt => opt.MapFrom(src => src.WellScanX))
                .ForMember(dest => dest.ScanY, opt => opt.MapFrom(src => src.WellScanY));

            // Protocol id and version come from the nested Protocol when it is present, and
            // otherwise from the flat ProtocolId and ProtocolVersion. StartTimes is converted
            // element by element with ConvertToUtcDate, and a null list stays null. CreatedBy
            // takes the user's Sub, or an empty string when User is null.
            CreateMap<ScreenDto, Screen>()
                .ForMember(dest => dest.ProtocolId, opt => opt.MapFrom(src => src.Protocol != null ? src.Protocol.Id : src.ProtocolId))
                .ForMember(dest => dest.ProtocolVersion, opt => opt.MapFrom(src => src.Protocol != null ? src.Protocol.Version : src.ProtocolVersion))
                .ForMember(dest => dest.StartedAt, opt => opt.MapFrom(src => HelperFunctions.ConvertToUtcDate(src.StartedAt)))
              .ForMember(dest => dest.EndedAt, opt => opt.MapFrom(src => HelperFunctions.ConvertToUtcDate(src.EndedAt!)))

               .ForMember(
                    dest => dest.StartTimes,
                    opt => opt.MapFrom(
                        src => src.StartTimes != null ?
                        src.StartTimes.Select<string, DateTime?>(x => HelperFunctions.ConvertToUtcDate(x.ToString())) : (IEnumerable<DateTime?>?)null))

                .ForMember(dest => dest.CreatedBy, opt => opt.MapFrom(src => src.User != null ? src.User.Sub : string.Empty))
                .ForMember(dest => dest.LastModifiedAt, opt => opt.MapFrom(src => HelperFunctions.ConvertToUtcDate(src.LastModifiedAt!)))
                ;

            #endregion
        
            #region PyReaderLinearRegression

            // ReverseMap also registers the opposite direction, mapping from the snake-case python
            // reader names such as Curve_Data_Points to the camel-case response names.
            CreateMap<LinearRegressionResult, ResponseLinearRegressionResult>()
                .ForMember(dest=>dest.curveDataPoints, opt=>opt.MapFrom(src=>src.Curve_Data_Points))
                .ReverseMap();
            // R_Squared and Adjusted_R_Squared are renamed to rSquared and adjustedRSquared, and
            // ReverseMap adds the way back.
            CreateMap<LinearRegressionmetrics, ResponseLinearRegressionMetrics>()
                .ForMember(dest => dest.rSquared, opt => opt.MapFrom(src => src.R_Squared))
                .ForMember(dest => dest.adjustedRSquared, opt => opt.MapFrom(src => src.Adjusted_R_Squared))
                .ReverseMap();



            #endregion

            #region PyReaderCubic4PLR5PL

            // Besides the R-squared pair, SS_Total is exposed to the UI as tss.
            CreateMap<Cubic4PL5PLMetrics, Cubic4PL5PLMetricsToUI>()
                .ForMember(dest => dest.rSquared, opt => opt.MapFrom(src => src.R_Squared))
                 .ForMember(dest => dest.adjustedRSquared, opt => opt.MapFrom(src => src.Adjusted_R_Squared))
                 .ForMember(dest => dest.tss, opt => opt.MapFrom(src => src.SS_Total))
                 .ReverseMap();

            // Only the curve points need renaming; ReverseMap allows the UI shape to be turned
            // back into the reader shape.
            CreateMap<Cubic4PL5PLResponseResult, Cubic4PL5PLResponseResultToUI>()
                .ForMember(dest => dest.curveDataPoints, opt => opt.MapFrom(src => src.Curve_Data_Points))
                .ReverseMap();


            #endregion

            #region EntityToDto

            // Dates go out as strings through ConvertToISO. The measurement sequence, plate type,
            // plate map and auto-exports are ignored, so they stay at their defaults on the DTO
            // produced by this map.
            CreateMap<Protocol, ProtocolDto>()
                 .ForMember(dest => dest.CreatedAt, opt => opt.MapFrom(src => HelperFunctions.ConvertToISO(src.CreatedAt)))
                 .ForMember(dest => dest.LastModifiedAt, opt => opt.MapFrom(src => HelperFunctions.ConvertToISO(src.LastModifiedAt)))

                 .ForMember(dest => dest.MeasurementSequence, opt => opt.Ignore())
                 .ForMember(dest => dest.PlateType, opt => opt.Ignore())
                 .ForMember(dest => dest.PlateMap, opt => opt.Ignore())
                 .ForMember(dest => dest.AutoExports, opt => opt.Ignore());

            // Format is ignored, so this map leaves it at its default.
            CreateMap<PlateType, PlateTypeDto>()
                 .ForMember(dest => dest.CreatedAt, opt => opt.MapFrom(src => HelperFunctions.ConvertToISO(src.CreatedAt)))
                 .ForMember(dest => dest.LastModifiedAt, opt => opt.MapFrom(src => HelperFunctions.ConvertToISO(src.LastModifiedAt)))
                 .ForMember(dest => dest.Format, opt => opt.Ignore());
            
            
            // A same-type map whose main effect is to pass both dates through ConvertToISO again
            // while copying.
            CreateMap<PlateTypeSummaryDto, PlateTypeSummaryDto>()
                 .IgnoreAllNotPresentUnmapped()
                 .ForMember(dest => dest.CreatedAt, opt => opt.MapFrom(src => HelperFunctions.ConvertToISO(src.CreatedAt)))
                 .ForMember(dest => dest.LastModifiedAt, opt => opt.MapFrom(src => HelperFunctions.ConvertToISO(src.LastModifiedAt)));

            // Map, DefinedSampleGroups and PlateType are ignored here, although they are filled in
            // the DTO-to-entity direction above.
            CreateMap<PlateMap, PlateMapDto>()
                 .ForMember(dest => dest.Map, opt => opt.Ignore())
                 .ForMember(dest => dest.DefinedSampleGroups, opt => opt.Ignore())
                 .ForMember(dest => dest.PlateType, opt => opt.Ignore());
           
            CreateMap<SampleGroup, SampleGroupDto>();
            CreateMap<Mirror, MirrorDto>();
            CreateMap<OpticalFilter, OpticalFilterDto>();

            // Attributes, Children and Parent are ignored, mirroring the OperationDto-to-Operation
            // map.
            CreateMap<Operation, OperationDto>()
                  .ForMember(dest => dest.Attributes, opt => opt.Ignore())
                .ForMember(dest => dest.Children, opt => opt.Ignore())
                .ForMember(dest => dest.Parent, opt => opt.Ignore())
                ;
            // Every date member, including each StartTimes entry, is turned into a string with
            // ConvertToISO. Results is filled from WellMeasurements through the WellMeasurement
            // map. CreatedBy takes User.Name here, whereas the ScreenDto-to-Screen map stores
            // User.Sub.
            CreateMap<Screen, ScreenDto>()
                .ForMember(dest => dest.StartedAt, opt => opt.MapFrom(src => HelperFunctions.ConvertToISO(src.StartedAt)))
                .ForMember(dest => dest.StartTimes, opt => opt.MapFrom(src => src.StartTimes.Select(x => HelperFunctions.ConvertToISO(x))))
                .ForMember(dest => dest.EndedAt, opt => opt.MapFrom(src => HelperFunctions.ConvertToISO(src.EndedAt)))
                .ForMember(dest => dest.Results, opt => opt.MapFrom(src => src.WellMeasurements))
                .ForMember(dest => dest.CreatedBy, opt => opt.MapFrom(src => src.User != null ? src.User.Name : string.Empty))
                .ForMember(dest => dest.LastModifiedAt, opt => opt.MapFrom(src => HelperFunctions.ConvertToISO(src.LastModifiedAt)));
               


            CreateMap<OperationResults, PlateMeasurementDto>();
            CreateMap<WellMeasurement, WellMeasurementDto>();

            // List items show the operation's DisplayName as their Name.
            CreateMap<Operation, ProtocolListItemMeasurementDto>()
                .ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.DisplayName));

            // Only StartedAt needs conversion; Status is named explicitly but maps member to
            // member.
            CreateMap<ScreenResultList, ScreenResultListDto>()
                 .ForMember(dest => dest.Status, opt => opt.MapFrom(src => src.Status))
                 .ForMember(dest => dest.StartedAt, opt => opt.MapFrom(src => HelperFunctions.ConvertToISO(src.StartedAt)));
               


            // Lets a page of screen results be turned into a page of DTOs, with the
            // ScreenResultList map above available for the items.
            CreateMap<PaginatedListDto<ScreenResultList>, PaginatedListDto<ScreenResultListDto>>();

            #endregion

            #region CalculationsOperations

           

            CreateMap<OperationResults, PlateMeasurementDto>();
            // Builds a PartialType-wrapped DTO straight from the entity.
            CreateMap<PlateType, PartialType<PlateTypeDto>>();
            CreateMap<AutoExport, AutoExportDto>();
            CreateMap<Calculation, CalculationDto>()
                  .ForMember(dest => dest.Attributes, opt => opt.Ignore());

            #endregion

            #region User
            // ReverseMap makes the user map work both ways.
            CreateMap<User, UserDto>()
                .ReverseMap();
            #endregion

            #region Optics
            // Same-type merge map: Excitation is ignored during member mapping. AfterMap then maps
            // each source filter value into the existing destination value, so those nested
            // objects are updated in place rather than swapped for new instances. The return value
            // of each Map call is discarded, so the copy only lands through the destination
            // instance that already exists.
            CreateMap<FilterModule, FilterModule>()
              .IgnoreAllNotPresentUnmapped()
              .ForMember(dest => dest.Excitation, opt => opt.Ignore())
              .AfterMap((s, d, context) => {
                  context.Mapper.Map(s.Excitation.Value, d.Excitation.Value);
                  context.Mapper.Map(s.Excitation2.Value, d.Excitation2.Value);
                  context.Mapper.Map(s.Emission.Value, d.Emission.Value);
                  context.Mapper.Map(s.Emission2.Value, d.Emission2.Value);
              });

            // Same-type map for filter configurations, copied member by member.
            CreateMap<FilterConfig, FilterConfig>()
             .IgnoreAllNotPresentUnmapped();
            #endregion

            #region MeasurementSequences

            // The filter module is excluded from member mapping and then merged into the
            // destination's existing module in AfterMap, which uses the FilterModule map above
            // when the runtime types match.
            CreateMap<AbsorbanceFilterDto, AbsorbanceFilterDto>()
           .IgnoreAllNotPresentUnmapped()
           .ForMember(dest => dest.FilterModule, opt => opt.Ignore())
           .AfterMap((s, d, context) => context.Mapper.Map(s.FilterModule.Value, d.FilterModule.Value));


            // Plain same-type copy with no nested merge step.
            CreateMap<AbsorbanceSpectrometryDto, AbsorbanceSpectrometryDto>()
               .IgnoreAllNotPresentUnmapped();


            // IncludeBase pulls in the member configuration of the MeasurementOperationDto map
            // declared below; registration order inside the constructor does not matter for this.
            CreateMap<AbsorbanceMonochromatorDto, AbsorbanceMonochromatorDto>().IncludeBase<MeasurementOperationDto, MeasurementOperationDto>().IgnoreAllNotPresentUnmapped();

            // Mode is not assigned directly. AfterMap merges the source mode into the
            // destination's existing Mode object, which requires a map for that value's runtime
            // type, such as the MeasurementMode self map below.
            CreateMap<MeasurementOperationDto, MeasurementOperationDto>()
                .IgnoreAllNotPresentUnmapped()
                .ForMember(dest => dest.Mode, opt => opt.Ignore())
                .AfterMap((src, dest, context) => context.Mapper.Map(src.Mode.Value, dest.Mode.Value));

            // Same-type copy for measurement modes, used by the Mode merges.
            CreateMap<MeasurementMode, MeasurementMode>()
               .IgnoreAllNotPresentUnmapped();

            CreateMap<AlphaDto, AlphaDto>()
                .IgnoreAllNotPresentUnmapped();

            CreateMap<AlphaHighThroughputDto, AlphaHighThroughputDto>()
                .IgnoreAllNotPresentUnmapped();

            CreateMap<DelayDto, DelayDto>()
                .IgnoreAllNotPresentUnmapped();


            // Reagent1Details is merged into the destination's existing detail object after member
            // mapping instead of being replaced.
            CreateMap<DispenseDto, DispenseDto>()
                .IgnoreAllNotPresentUnmapped()
                .ForMember(dest => dest.Reagent1Details, opt => opt.Ignore())
                .AfterMap((s, d, context) => context.Mapper.Map(s.Reagent1Details.Value, d.Reagent1Details.Value));

                // Same-type copy for dispensing details, which the Reagent1Details merge can rely
                // on.
                CreateMap<DispensingDetail, DispensingDetail>()
                .IgnoreAllNotPresentUnmapped();

            // Also takes the MeasurementOperationDto configuration through IncludeBase.
            CreateMap<FluorescenceIntensityDto, FluorescenceIntensityDto>()
                .IncludeBase<MeasurementOperationDto, MeasurementOperationDto>()
                .IgnoreAllNotPresentUnmapped();



            CreateMap<FluorescencePolarizationDto, FluorescencePolarizationDto>()
                .IgnoreAllNotPresentUnmapped();


            CreateMap<KineticDto, KineticDto>()
               .IgnoreAllNotPresentUnmapped();


            CreateMap<LuminescenceDto, LuminescenceDto>()
               .IgnoreAllNotPresentUnmapped();


            CreateMap<LuminescenceEnhancedDto, LuminescenceEnhancedDto>()
               .IgnoreAllNotPresentUnmapped();


            CreateMap<LuminescenceUltraSensitiveDto, LuminescenceUltraSensitiveDto>()
               .IgnoreAllNotPresentUnmapped();


            CreateMap<ShakeDto, ShakeDto>()
                .IgnoreAllNotPresentUnmapped();


            CreateMap<TemperatureAdjustmentDto, TemperatureAdjustmentDto>()
                .IgnoreAllNotPresentUnmapped();


            // Window parameters are merged into the existing destination object in AfterMap, as
            // for the laser variant below.
            CreateMap<TimeResolvedFluorescenceLampDto, TimeResolvedFluorescenceLampDto>()
                .IgnoreAllNotPresentUnmapped()
                .ForMember(dest => dest.WindowParameters, opt => opt.Ignore())
                .AfterMap((s, d, context) => context.Mapper.Map(s.WindowParameters.Value, d.WindowParameters.Value));

            // Same nested merge of WindowParameters as the lamp variant.
            CreateMap<TimeResolvedFluorescenceLaserDto, TimeResolvedFluorescenceLaserDto>()
               .IgnoreAllNotPresentUnmapped()
               .ForMember(dest => dest.WindowParameters, opt => opt.Ignore())
               .AfterMap((s, d, context) => context.Mapper.Map(s.WindowParameters.Value, d.WindowParameters.Value));

            CreateMap<UpconvertingNanoparticlesDto, UpconvertingNanoparticlesDto>()
               .IgnoreAllNotPresentUnmapped();

            
            // Same-type copy for window parameters, used by both time-resolved fluorescence
            // merges.
            CreateMap<WindowParameters, WindowParameters>()
                .IgnoreAllNotPresentUnmapped();

            // Plain same-type map for operations, with no ignore rules.
            CreateMap<OperationDto, OperationDto>();
            #endregion

            #region StatisticalOperations

            // Same-type copies for the statistical operation DTOs, each sharing one ignore
            // setting.
            CreateMap<BasicArithmeticDto, BasicArithmeticDto>()
                .IgnoreAllNotPresentUnmapped();
            CreateMap<BlankCorrectionDto, BlankCorrectionDto>()
            .IgnoreAllNotPresentUnmapped();
            CreateMap<StatisticsDto, StatisticsDto>()
            .IgnoreAllNotPresentUnmapped();
            CreateMap<KineticStatisticsDto, KineticStatisticsDto>()
               .IgnoreAllNotPresentUnmapped();
            CreateMap<StandardCurveDto, StandardCurveDto>()
                .IgnoreAllNotPresentUnmapped();


            #endregion

            #region Exports

            // The flat auto-export settings are written into the nested Options and Context
            // members of the export request through ForPath, with each value read from its
            // PartialType wrapper.
            CreateMap<AutoExportDto, ExportRequestDto>()
                 .IgnoreAllNotPresentUnmapped()
                 .ForPath(dest=>dest.Options.Delimiter, opt=>opt.MapFrom(src=>src.Delimiter.Value))
                 .ForPath(dest => dest.Options.Format, opt => opt.MapFrom(src => src.Format.Value))
                 .ForPath(dest => dest.Options.Layout, opt => opt.MapFrom(src => src.LayoutType.Value))
                 .ForPath(dest => dest.Options.Type, opt => opt.MapFrom(src => src.Type.Value))
                 .ForPath(dest => dest.Context.FileName, opt => opt.MapFrom(src => src.Type.Value))
                
                ;
                
            #endregion

            // Same-type map so one Operation entity can be copied onto another.
            CreateMap<Operation, Operation>();
        }
    }


}
