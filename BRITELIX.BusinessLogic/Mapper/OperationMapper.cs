/*
 * Converts operations between entity and DTO form with AutoMapper, and handles the attributes
 * payload separately because its class depends on the operation. Each operation's Type selects the
 * concrete attributes class from OperationClassType.operationClassTypes. Entity to DTO maps
 * children recursively and wraps the typed attributes in a PartialType. DTO to entity merges
 * incoming values over the stored attributes and stores the result back as deserialized JSON. For
 * kinetic operations it also updates existing children, matched by Id.
 */
using AutoMapper;
using BRITELIX.Entities.Converters;
using BRITELIX.Entities;
using BRITELIX.Entities.Dtos;
using Macross.Json.Extensions;
using BRITELIX.Entities.Dtos.MeasurementSequence;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.CSharp;
using BRITELIX.Entities.EnumTypes;
using System.Text.Json;
using System.Text.Json.Nodes;
using BRITELIX.Entities.Dtos.Optics;

namespace BRITELIX.BusinessLogic.Mapper;
public class OperationMapper
{
    public static OperationDto MapFromEntityToDto(IMapper mapper, Operation operation)
    {
        // A null operation yields a null DTO, which the check before the return turns into an
        // ArgumentNullException.
        OperationDto? operationDto = operation != null ? mapper.Map<Operation, OperationDto>(operation) : null;
        if (operation != null && operationDto != null)
        {
            if (operation.Children is not null)
            {
                if(operation.Children.Count > 0)
                {

                    List<OperationDto> childrenDto = new List<OperationDto>();

                    foreach (var child in (operation.Children as List<Operation>))
                    {
                        // Each child goes through this same method, so grandchildren and their
                        // attributes are converted too.
                        OperationDto childOut = MapFromEntityToDto(mapper, child);

                        childrenDto.Add(childOut);
                    }

                    operationDto.Children = childrenDto;
                }
            }

            Type attributesType = OperationClassType.operationClassTypes[operation.Type];
            var serializationOptions = JsonSerializationOptions.SerializationOptions();

            OperationAttributes ? OperationAttributesOut = null;

            // MapFromDtoToEntity stores attributes as a JsonElement. Its text is parsed again and
            // deserialized into the concrete class for this operation type.
            if (operation.Attributes is JsonElement)
            {
                OperationAttributesOut = JsonSerializer.Deserialize(JsonObject.Parse(operation.Attributes?.ToString()), attributesType, serializationOptions);
            }
            else if (operation.Attributes is OperationAttributes)
            {
                OperationAttributesOut = (OperationAttributes)operation.Attributes;
            }

            if (OperationAttributesOut != null)
            {
                operationDto.Attributes = new PartialType<OperationAttributes>(OperationAttributesOut);
            }
        }


        ArgumentNullException.ThrowIfNull(operationDto);

        return operationDto;
    }

    public static Operation MapFromDtoToEntity(IMapper mapper, OperationDto operationDto, Operation operationEntity = null)
    {
        // With an existing entity, AutoMapper writes onto that instance and it is the one
        // returned. Otherwise a new entity is created.
        operationEntity = operationEntity != null ? mapper.Map(operationDto, operationEntity) : mapper.Map<Operation>(operationDto);

        Type attributesType = OperationClassType.operationClassTypes[operationEntity.Type];

        OperationAttributes? output = null;

        if ((object?)operationEntity?.Attributes != null)
        {
            var serializationOptions = JsonSerializationOptions.SerializationOptions();

            // deserialize into an object
            var attributes = JsonSerializer.Deserialize(JsonNode.Parse(operationEntity?.Attributes?.ToString()), attributesType, serializationOptions);

            // cast to type of the attributes
            MeasurementOperationDto? attributesFilter = attributes as MeasurementOperationDto;

            // transform to type of the dto
            PartialType<FilterModule>? filtersDfd = attributesFilter != null && operationDto?.Attributes.Value != null ? ((MeasurementOperationDto)operationDto.Attributes.Value)?.FilterModule : null;

            // The merge runs only when the stored attributes are a measurement operation and both
            // the stored and incoming filter modules hold values. Stored filters are the base, and
            // each of the four slots is replaced only where the DTO supplies a value. For example,
            // a request setting only Emission keeps the stored Excitation, Excitation2 and
            // Emission2.
            if (filtersDfd != null && filtersDfd?.Value != null && attributesFilter?.FilterModule.Value != null)
            {
                var filters = attributesFilter.FilterModule.Value;

                if(filters == null)
                {
                    filters = new FilterModule();
                }


                if (filtersDfd?.Value?.Excitation.Value != null)
                {
                    filters.Excitation = filtersDfd?.Value?.Excitation.Value;
                }
                if (filtersDfd?.Value?.Emission.Value != null)
                {
                    filters.Emission = filtersDfd?.Value?.Emission.Value;
                }
                if (filtersDfd?.Value?.Excitation2.Value != null)
                {
                    filters.Excitation2 = filtersDfd?.Value?.Excitation2.Value;
                }
                if (filtersDfd?.Value?.Emission2.Value != null)
                {
                    filters.Emission2 = filtersDfd?.Value?.Emission2.Value;
                }

                MeasurementOperationDto? dtoVal = (MeasurementOperationDto?)operationDto?.Attributes.Value;

                if (dtoVal != null)
                {
                    // The merged module goes back into the DTO's attributes, so the mapping below
                    // copies the merged filters rather than the partial ones.
                    dtoVal.FilterModule = (PartialType<FilterModule>)filters;
                }
            }

            output = (OperationAttributes)attributes;
        }


        // When there are no stored attributes, a new attributes object is built from the DTO's
        // wrapper alone.
        OperationAttributes OperationAttributesOut = output != null ? mapper.Map(operationDto?.Attributes.Value, output) : mapper.Map<OperationAttributes>(operationDto?.Attributes);

        if (operationEntity != null)
        {
            var serializationOptions = JsonSerializationOptions.SerializationOptions(true);
            // Serializing and then deserializing as object leaves Attributes holding a
            // JsonElement, which is the form MapFromEntityToDto reads back.
            operationEntity.Attributes = JsonSerializer.Deserialize<object>(JsonSerializer.Serialize<object>(OperationAttributesOut, serializationOptions), serializationOptions);
        }

        if ((operationEntity?.Type == OperationType.PLATE_KINETIC || operationEntity?.Type == OperationType.WELL_KINETIC))
        {

            if (operationDto != null)
            {
                if (operationDto?.Children != null)
                {
                    if (operationDto?.Children.Value?.Count > 0)
                    {
                        foreach (var kineticChild in operationDto!.Children!.Value!)
                        {
                            // A DTO child with no entity child of the same Id is skipped, so this
                            // path updates existing children but never adds any.
                            var currChild = operationEntity?.Children?.Find(delegate (Operation child)
                            {
                                return child.Id == kineticChild.Id.Value;
                            });

                            if (currChild != null)
                            {
                                MapFromDtoToEntity(mapper, kineticChild, currChild);
                            }
                        }
                    }
                }
            }
        }

        return operationEntity;
    }

}
