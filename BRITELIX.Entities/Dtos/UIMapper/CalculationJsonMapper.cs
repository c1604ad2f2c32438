/*
 * Converts calculations between JsonObject and CalculationDto. Reading deserializes the same JSON
 * twice: once into the shared CalculationDto fields and once into the attributes class chosen by
 * the "type" field, which is then stored in the DTO's Attributes. Writing merges the DTO and its
 * attributes back into one JsonObject through MergeObjects. The list methods apply these steps to
 * each item and drop null results.
 */
using BRITELIX.Entities.Converters;
using BRITELIX.Entities.Dtos.Calculations;
using System.Text.Json;
using System.Text.Json.Nodes;
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.Entities.Dtos.UIMapper;

public class CalculationJsonMapper
{
    public static CalculationDto? JsonCalculationDataToDto(JsonObject calculationData)
    {
        // Step 1: Check if the type is present
        if (!calculationData.TryGetPropertyValue("type", out JsonNode? typeNode) || typeNode is null)
            return null;

        // Step 2: Parse the correct type
        var type = CalculationType.Basic;
        // Parsing ignores case, so "basic" and "Basic" give the same member.
        Enum.TryParse<CalculationType>(typeNode.ToString(), true, out type);

        Type? concreteCalculationType = CalculationClassType.calculationClassTypes[type];

        var options = JsonSerializationOptions.SerializationOptions();

        // Step 3: Deserialize CalculationDto
        CalculationDto? calculationDto = JsonSerializer.Deserialize<CalculationDto>(calculationData, options);

        if (calculationDto is not null)
        {
            // The second pass reads the type-specific fields from the same JSON; the cast requires
            // the chosen class to be a CalculationAttributes.
            var attributes = (CalculationAttributes?)JsonSerializer.Deserialize(calculationData, concreteCalculationType, options);
            calculationDto.Attributes = attributes;
        }

        return calculationDto;
    }

    public static JsonObject? CalculationDtoToJson(CalculationDto? calculationDto)
    {
        // With a null DTO the null-conditional chain passes null for both arguments.
        return MergeObjects.MergeTwoObjects(calculationDto, calculationDto?.Attributes.Value);
    }

    public static List<JsonObject> CalculationDtoListToJson(List<CalculationDto>? calculationDtos)
    {
        var jsonCalculationsList = new List<JsonObject>();

        if (calculationDtos != null)
        {
            calculationDtos.ForEach((operationDto) =>
            {
                var jsonOperation = CalculationDtoToJson(operationDto);
                if (jsonOperation is not null)
                {
                    jsonCalculationsList.Add(jsonOperation);
                }
            });
        }

        return jsonCalculationsList;
    }

    public static List<CalculationDto> JsonCalculationListToDto(List<JsonObject>? jsonCalculations)
    {
        var calculationsDtoList = new List<CalculationDto>();

        if (jsonCalculations != null)
        {
            jsonCalculations.ForEach((jsonOperation) =>
            {
                var operationDto = JsonCalculationDataToDto(jsonOperation);
                if (operationDto is not null)
                {
                    calculationsDtoList.Add(operationDto);
                }
            });
        }

        return calculationsDtoList;
    }
}
