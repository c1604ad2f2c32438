/*
 * Converts calculations between entity and DTO form with AutoMapper, handling the polymorphic
 * Attributes payload by hand. Both directions look up the concrete attributes class from the
 * calculation's Type in CalculationClassType.calculationClassTypes and deserialize the JSON into
 * it. Entity to DTO wraps the typed attributes in the DTO. DTO to entity merges the DTO's
 * attributes onto any attributes already held by the entity, then stores them back as plain JSON.
 */
using AutoMapper;
using BRITELIX.Entities;
using BRITELIX.Entities.Converters;
using BRITELIX.Entities.Dtos.Calculations;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BRITELIX.BusinessLogic.Mapper
{
    public static class CalculationMapper
    {
        public static CalculationDto MapFromEntityToDto(IMapper mapper, Calculation calculation)
        {
            // A null calculation gives a null DTO, so the null check below throws an
            // ArgumentNullException rather than returning null.
            CalculationDto calculationDto = calculation == null ? null : mapper.Map<Calculation, CalculationDto>(calculation);

            if (calculation != null && calculationDto != null)
            {
                // The dictionary indexer throws KeyNotFoundException if the calculation's Type has
                // no registered attributes class.
                Type type = CalculationClassType.calculationClassTypes[calculation.Type];

                JsonSerializerOptions options = JsonSerializationOptions.SerializationOptions(false);

                CalculationAttributes calculationAttributes = null;

                // A raw JsonElement is parsed again into the concrete class, and an already typed
                // value is used as it is. Any other value leaves the DTO's Attributes as
                // AutoMapper set them.
                if (calculation.Attributes is JsonElement)
                {
                    calculationAttributes = (CalculationAttributes)JsonSerializer.Deserialize(
                        JsonObject.Parse(calculation.Attributes?.ToString()),
                        type,
                        options
                    );
                }

                else if (calculation.Attributes is CalculationAttributes)
                {
                    calculationAttributes = (CalculationAttributes)calculation.Attributes;
                }

                if (calculationAttributes != null)
                {
                    calculationDto.Attributes = new(calculationAttributes);
                }

            }

            ArgumentNullException.ThrowIfNull(calculationDto, nameof(calculationDto));

            return calculationDto;
        }

        public static Calculation MapFromDtoToEntity(IMapper mapper, CalculationDto calculationDto, Calculation? calculationEntity = null)
        {
            // When an entity is passed in, the DTO is mapped onto that instance, so fields the
            // mapping does not write keep their current values.
            calculationEntity = calculationEntity == null ?
                mapper.Map<Calculation>(calculationDto) :
                mapper.Map<CalculationDto, Calculation>(calculationDto, calculationEntity);

            CalculationAttributes? calculationEntityAttribute = null;

            if(calculationEntity != null && calculationEntity.Attributes is not null)
            {
                // Like the entity-to-DTO path, this throws KeyNotFoundException for an
                // unregistered Type.
                Type type = CalculationClassType.calculationClassTypes[calculationEntity.Type];

                JsonSerializerOptions options = JsonSerializationOptions.SerializationOptions(false);

                var calculationEntityAttributeValue = JsonSerializer.Deserialize(
                    JsonNode.Parse(calculationEntity.Attributes?.ToString()),
                    type,
                    options
                );

                if (calculationEntityAttributeValue != null)
                {
                    calculationEntityAttribute = (CalculationAttributes)calculationEntityAttributeValue;
                }

            }

            // Without existing attributes, a new object is mapped from the DTO. Otherwise the DTO
            // values are merged onto the existing ones, and .Value throws
            // InvalidOperationException if the DTO has no attributes.
            calculationEntityAttribute = calculationEntityAttribute == null ?
                mapper.Map<CalculationAttributes>(calculationDto.Attributes) : 
                mapper.Map<CalculationAttributes, CalculationAttributes>(calculationDto.Attributes.Value, calculationEntityAttribute);

            if(calculationEntity != null)
            {
                JsonSerializerOptions options = JsonSerializationOptions.SerializationOptions(true);

                // Serializing and then deserializing as object leaves a JsonElement in Attributes
                // instead of the typed class, which is the form the JsonElement branch of
                // MapFromEntityToDto reads back.
                var jsonValue = JsonSerializer.Deserialize<object>(JsonSerializer.Serialize<object>(calculationEntityAttribute, options), options);

                if(jsonValue != null)
                {
                    calculationEntity.Attributes = jsonValue;
                }
            }
            

            return calculationEntity;
        }
    }
}
