/*
 * Converts protocols between entity and transfer-object forms and builds list items with error
 * summaries. Dto-to-entity mapping writes into an existing entity when one is given and carries
 * the plate type id and plate map across. It links the plate map through a single
 * ProtocolsPlateMaps row and updates operations and calculations only where ids match, while auto
 * exports are updated or appended. Entity-to-dto mapping returns an ErrorOr failure instead of a
 * null result. The listing mapping flattens the measurement sequence and attaches an error string
 * built by GetErrorsInProtocol.
 */
using AutoMapper;
using ErrorOr;
using BRITELIX.Entities;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Exports;
using BRITELIX.Entities.Dtos.MeasurementSequence;
using BRITELIX.Entities.Dtos.Resources;
using BRITELIX.Entities.EnumTypes;
using BRITELIX.Entities.Common.Errors;
using System.Text;

namespace BRITELIX.BusinessLogic.Mapper
{
    public class ProtocolMapper
    {
        /// <summary>
        /// Joins section names and messages in the error string, e.g. "general||message".
        /// </summary>
        private static readonly string _separator = "||";
        private static readonly string _operations = "operations";
        private static readonly string _general = "general";
        private static readonly string _calculations = "calculations";

        /// <summary>
        /// Maps from Dto to Entity
        /// </summary>
        /// <param name="mapper"></param>
        /// <param name="protocolDto"></param>
        /// <param name="protocol"></param>
        /// <returns></returns>
        public static Protocol MapFromDtoToEntity(IMapper mapper, ProtocolDto protocolDto, Protocol protocol = null)
        {
            var plateMapId = Guid.Empty;
            // Taken before the mapping call, so the plate map held by the incoming entity is still
            // known after AutoMapper writes into protocol.
            PlateMap? plateMap = protocol?.PlateMap;
            // Strict mode needs a plate type in the DTO whose Guid is marked present; otherwise
            // the id set by the general mapping is kept.
            var isStrictPlateTypeIdMapping = protocolDto.PlateType.Value is not null && protocolDto.PlateType.Value.Guid.IsPresent;

            // When the plate format changes, the current plate map id is saved so it can be put
            // back on the remapped plate map.
            if (protocol?.PlateMap is not null && protocolDto.PlateFormat.Value != protocol.PlateFormat)
            {
                plateMapId = protocol.PlateMap.Id;
            }

            // With an existing entity AutoMapper writes into that instance, so the caller's object
            // comes back updated; otherwise a new entity is created.
            protocol = protocol != null ? mapper.Map<ProtocolDto, Protocol>(protocolDto, protocol) : mapper.Map<Protocol>(protocolDto);

            protocol.PlateTypeId = isStrictPlateTypeIdMapping
                ? protocolDto.PlateType.Value?.Guid.Value
                : protocol.PlateTypeId;

            if (plateMap != null)
            {
                // Keeps the captured plate map's plate type in step with the protocol.
                plateMap.PlateTypeId = isStrictPlateTypeIdMapping
                    ? protocolDto.PlateType.Value?.Guid.Value
                    : protocol.PlateTypeId;
            }

            if (protocolDto.PlateMap.Value != null)
            {
                // Maps onto the entity's plate map when there is one, else creates a new one;
                // either result replaces the captured plateMap.
                plateMap = protocol.PlateMap != null ? mapper.Map<PlateMapDto, PlateMap>(protocolDto.PlateMap.Value!, protocol.PlateMap) : mapper!.Map<PlateMap>(protocolDto.PlateMap.Value);

                // Only when the format changed is the saved id restored.
                if (protocol.PlateMap != null && plateMapId != Guid.Empty)
                {
                    protocol.PlateMap.Id = plateMapId;
                }
            }

            // For plate map and extend table configuration
            plateMap?.DefinedSampleGroups?.ForEach(group => group.PlateMapId = plateMap.Id);

            if (plateMap != null)
            {
                // Replaces any existing links with one row; protocol id and version fall back to
                // the entity's values when the DTO leaves them null.
                protocol!.ProtocolsPlateMaps = new List<ProtocolsPlateMaps> { new() { PlateMapId = plateMap.Id, ProtocolId = protocolDto.Id.Value ?? protocol.Id, ProtocolVersion = protocolDto.Version.Value ?? protocol.Version, PlateMap = plateMap } };
            }
           
            // Update measurement sequence
            protocolDto.MeasurementSequenceDtos.Value?.ForEach(op =>
            {
                // Only operations already on the entity are updated; DTO operations with unknown
                // ids are ignored, not added.
                var existedOp = protocol.Operations?.FirstOrDefault(i => i.Id == op.Id.Value);

                if (existedOp != null)
                {
                    OperationMapper.MapFromDtoToEntity(mapper, op, existedOp);
                }
            });

            // Update evaluation sequence
            protocolDto.EvaluationSequenceDtos.Value?.ForEach(calc =>
            {
                // Calculations follow the same rule: unmatched ids are skipped.
                var existedCalc = protocol.Calculations?.FirstOrDefault(i => i.Id == calc.Id.Value);
                if (existedCalc != null)
                {
                    CalculationMapper.MapFromDtoToEntity(mapper, calc, existedCalc);
                }
            });

            // Update auto export list
            protocolDto.AutoExports.Value?.ForEach(ae =>
            {
                // Unlike operations and calculations, unmatched auto exports are appended, and the
                // list is created if it is null.
                var existedAutoExport = protocol.AutoExports?.FirstOrDefault(i => i.Id == ae.Id.Value);
                if (existedAutoExport != null)
                {
                    mapper.Map(ae, existedAutoExport);
                }
                else
                {
                    protocol.AutoExports ??= new List<AutoExport>();
                    protocol.AutoExports.Add(mapper.Map<AutoExport>(ae));
                }
            });
            return protocol;
        }


        /// <summary>
        /// Maps from entity to dto
        /// </summary>
        /// <param name="mapper"></param>
        /// <param name="protocol"></param>
        /// <returns></returns>
        public static ErrorOr<ProtocolDto> MapFromEntityToDto(IMapper mapper, Protocol protocol)
        {
            var protocolDto = mapper.Map<ProtocolDto>(protocol);
            // Either a null mapping result or a null entity becomes the protocol mapper failure
            // instead of a null DTO.
            if (protocolDto is null || protocol is null)
            {
                return Errors.Common.Failure(
                    ValidationErrorMessage.PROTOCOL_MAPPER_ISSUE_CODE,
                    ValidationErrorMessage.PROTOCOL_MAPPER_ISSUE);
            }
            // Plate type is mapped explicitly and set to null when the entity has none.
            protocolDto.PlateType = protocol?.PlateType != null ? mapper.Map<PlateTypeDto>(protocol.PlateType) : null;

            // The first linked plate map wins; the direct PlateMap property is used only when
            // there are no links and the mapped DTO has no plate map yet.
            if(protocol?.ProtocolsPlateMaps?.Count > 0)
            {
                // Right now, for backward compatible, the UI only know 1 Plate Map per protocol.
                protocolDto.PlateMap = PlateMapMapper.MapFromEntityToDto(mapper, protocol.ProtocolsPlateMaps[0].PlateMap);
            }
            else if (protocolDto.PlateMap.Value is null && protocol?.PlateMap is not null)
            {
                protocolDto.PlateMap = PlateMapMapper.MapFromEntityToDto(mapper, protocol?.PlateMap);
            }

            // Each operation goes through OperationMapper; a null Operations list wraps a null
            // value.
            protocolDto.MeasurementSequenceDtos = new(protocol?.Operations?.Select(i => OperationMapper.MapFromEntityToDto(mapper, i)).ToList());

            // Convert from entity to dto one-by-one to avoid configuration checking which stop the process when has
            // bad configuration, and we want to continue even have a bad call configuration.
            protocolDto.EvaluationSequenceDtos = protocol?.Calculations?.Select(i => CalculationMapper.MapFromEntityToDto(mapper, i)).ToList();


            if (protocol?.AutoExports is not null)
            {
                var autoExports = mapper.Map<List<AutoExportDto>>(protocol.AutoExports);
                // A null list from AutoMapper is reported as the same failure as a null protocol.
                if (autoExports is null)
                {
                    return Errors.Common.Failure(
                        ValidationErrorMessage.PROTOCOL_MAPPER_ISSUE_CODE,
                        ValidationErrorMessage.PROTOCOL_MAPPER_ISSUE);
                }

                protocolDto.AutoExports = new(autoExports);
            }

            return protocolDto;
        }


        /// <summary>
        /// Maps protocol list item dto from protocol dto
        /// </summary>
        /// <param name="mapper"></param>
        /// <param name="protocolDto"></param>
        /// <returns></returns>
        public static ProtocolListItemDto MapFromDtoToListingDto(IMapper mapper, ProtocolDto? protocolDto)
        {
            List<ProtocolsMeasurementDto> measurementSequence = new();

            // Each top-level step becomes one entry, and its children become KineticOperations
            // with null names turned into empty strings.
            protocolDto.MeasurementSequenceDtos.Value?.ForEach(o =>
            {
                var childoperations = new List<KineticOperations>();

                if(o.Children.Value is not null && o.Children.Value.Any()) 
                {
                    foreach (var operation in o.Children.Value)
                    {
                        childoperations.Add(new KineticOperations
                        {
                            Name = operation.Name.Value ?? "",
                            Type = operation.Type.Value
                        });
                    }
                }
                measurementSequence.Add(new ProtocolsMeasurementDto
                {
                    Name = o.Name.Value ?? "",
                    Type = o.Type.Value,
                    Operations = childoperations
                });
            });

            // ActiveMode is always 0 here. The plate type summary uses Guid.Empty and an empty
            // name when those are missing, and it takes the colour from the enum name in lower
            // case.
            var protocolListItemDto = new ProtocolListItemDto
            {
                Guid = protocolDto.Id.Value ?? null,
                Version = protocolDto.Version.Value ?? null,
                Name = protocolDto.Name.Value ?? "",
                CreatedBy = protocolDto.CreatedBy.Value ?? "",
                CreatedAt = protocolDto.CreatedAt.Value,
                ActiveMode = 0,
                PlateFormat = protocolDto.PlateFormat.Value,
                Optics = protocolDto.Optics.Value,
                PlateType = protocolDto?.PlateType.Value is null ? null : new PlateTypeSummaryDto { Id = protocolDto.PlateType.Value?.Guid.Value ?? Guid.Empty, Name = protocolDto.PlateType.Value?.Name.Value ?? "", color = protocolDto.PlateType.Value is null ? "" : protocolDto.PlateType.Value?.PlateColor.Value?.ToString().ToLower() },
                PlateMap = protocolDto?.PlateMap.Value?.Map.Value,
                MeasurementSequence = measurementSequence,
                IsFactoryPreset = protocolDto?.IsFactoryPreset.Value ?? false,
                Errors = GetErrorsInProtocol(protocolDto)
            };

            return protocolListItemDto;
        }

        /// <summary>
        /// Checks the general, operations and calculations steps in that order for the protocol
        /// list workflow, and after the first two steps adds a separator whenever the string is not
        /// empty. A null DTO counts as failing every check.
        /// </summary>
        private static string GetErrorsInProtocol(ProtocolDto protocolDto) 
        {
            var errorMsg = new StringBuilder();

            if (!(protocolDto?.IsValid(WorkFlowMode.ProtocolList, ProtocolStep.GENERAL) ?? false))
            {
                // The first error of the validation result becomes the message for this section.
                errorMsg.Append(_general + _separator + protocolDto?.ValidationResult()?.Errors[0]);
            }

            if (errorMsg.Length > 0)
            {
                errorMsg.Append(_separator);
            }

            if (!(protocolDto?.IsValid(WorkFlowMode.ProtocolList, ProtocolStep.OPERATIONS) ?? false))
            {
                errorMsg = errorMsg.Append(_operations + _separator + protocolDto?.ValidationResult()?.Errors[0]);
            }

            if (errorMsg.Length > 0)
            {
                errorMsg.Append(_separator);
            }

            // A failed calculation check only adds a separator; calculation messages come from
            // ErrorMessages below.
            if (!(protocolDto?.IsValid(WorkFlowMode.ProtocolList, ProtocolStep.CALCULATIONS) ?? false))
            {
                if (errorMsg.Length > 0) 
                {
                    errorMsg.Append(_separator);
                }
            }

            if(protocolDto?.ErrorMessages != null && protocolDto.ErrorMessages.Count > 0) 
            {
                // Each message follows the section name, e.g. messages A and B give
                // "calculations||A||B".
                errorMsg = errorMsg.Append(_calculations);
                foreach (var calculationError in protocolDto.ErrorMessages) 
                {
                    errorMsg = errorMsg.Append(_separator + calculationError);
                }
            }

            return errorMsg.ToString();
        }

    }
}
