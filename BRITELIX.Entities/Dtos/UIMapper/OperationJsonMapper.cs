/*
 * Converts operations between JsonObject and OperationDto, as the calculation mapper does, but
 * with child operations. Reading parses the shared OperationDto fields, then the attributes class
 * chosen by "type", and for each JSON child whose id matches a child already on the DTO, it maps
 * that child recursively and copies only its Attributes across. Writing merges each DTO with its
 * attributes and, for the two kinetic types, adds a "children" array, which the list writer
 * rebuilds recursively so that deeper levels are included.
 */
using BRITELIX.Entities.Converters;
using BRITELIX.Entities.Dtos.MeasurementSequence;
using System.Text.Json;
using System.Text.Json.Nodes;
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.Entities.Dtos.UIMapper;

public class OperationJsonMapper
{
    public static OperationDto? JsonOperationDataToDto(JsonObject data)
    {
        // Stays null when data is null or lacks a non-null "type", and JsonOperationListToDto then
        // leaves the item out.
        var operationDto = (OperationDto?)null;
        // Step 1: Check if the type is present
        if (data is not null && data.TryGetPropertyValue("type", out JsonNode? typeNode) && typeNode is not null)
        {
            var type = OperationType.STACKER;
            // Parsing ignores case, as in the calculation mapper.
            Enum.TryParse<OperationType>(typeNode.ToString(), true, out type);

            Type? concreteOperationType = OperationClassType.operationClassTypes[type];

            var options = JsonSerializationOptions.SerializationOptions();

            // Step 3: Deserialize OperationDto
            operationDto = JsonSerializer.Deserialize<OperationDto>(data, options);

            if (operationDto is not null)
            {
                var attributes = (OperationAttributes?)JsonSerializer.Deserialize(data, concreteOperationType, options);
                operationDto.Attributes = new(attributes);
            }

            // Reads the key spelled "Children", while OperationDtoToJson writes "children";
            // AsArray throws if the value is not a JSON array.
            var childOperations = data["Children"]?.AsArray();
            if (childOperations is not null && childOperations.Count > 0)
            {
                // Step 4: In case we received children as well, we go to deep mapping
                foreach (JsonObject childOp in childOperations)
                {
                    // A null element or a missing id gives Convert.ToInt32(null) = 0, so it can
                    // only match a child whose Id is 0; non-numeric text throws FormatException.
                    var childOperationId = Convert.ToInt32(childOp?["id"]?.ToString());
                    OperationDto? childOperationToMap = null;
                    // Find existing child in operationDto.Children.Value
                    if (operationDto?.Children.Value is not null)
                    {
                        // Only children already on the DTO are updated; a JSON child with no
                        // matching Id is ignored, never added.
                        childOperationToMap = operationDto.Children
                        .Value.Find(o => o.Id.Value == childOperationId);
                    }

                    if (childOperationToMap != null)
                    {
                        // Recursively set updated properties
                        var tempCalcualtionStoreForAttributes = JsonOperationDataToDto(childOp!);

                        if (tempCalcualtionStoreForAttributes is not null)
                        {
                            childOperationToMap.Attributes = tempCalcualtionStoreForAttributes.Attributes;
                        }
                    }
                }
            }

        }


        return operationDto;
    }

    public static JsonObject? OperationDtoToJson(OperationDto? operationDto)
    {
        var operationNode =  MergeObjects.MergeTwoObjects(operationDto, operationDto?.Attributes.Value, true);

        // Children are written only for PLATE_KINETIC and WELL_KINETIC; other operations keep just
        // the merged object.
        if (operationDto is not null && operationDto.Children.Value?.Count > 0 && operationDto.Type.Value is OperationType.PLATE_KINETIC or OperationType.WELL_KINETIC)
        {
            var jsonOperationArray = new JsonArray();
            foreach (var childOperation in operationDto.Children.Value) 
            {
                // Each child is merged one level deep here; deeper children are filled in by
                // OperationDtoListToJson.
                var jsonOperationObj = MergeObjects.MergeTwoObjects(childOperation, childOperation?.Attributes.Value, true);
                jsonOperationArray.Add(jsonOperationObj);
            }

            operationNode["children"] = jsonOperationArray;
        }

        return operationNode;
    }

    public static List<JsonObject> OperationDtoListToJson(List<OperationDto>? operationDtos)
    {
        var jsonOperationsList = new List<JsonObject>();

        if (operationDtos != null)
        {
            operationDtos.ForEach((operationDto) =>
            {
                var jsonOperation = OperationDtoToJson(operationDto);

                 // Acts only when the JSON already holds a "children" array, such as the one
                 // OperationDtoToJson adds for kinetic types; the array is cleared and refilled by
                 // recursing, so each child gets its own nested children. For example, a
                 // WELL_KINETIC parent with two kinetic children that each have children ends with
                 // two child objects, each carrying its own children array.
                 if (operationDto.Children.IsPresent && operationDto.Children.Value?.Count > 0) // Indicates partial DTO passed/received
                    {
                        // Convert Portion of Json again (as now change happened) :-
                        if (jsonOperation != null && jsonOperation["children"] != null)
                        {
                            if (jsonOperation["children"] is JsonArray jsonChildArray)
                            {
                                jsonChildArray?.Clear();
                                var jsonChildArrayObject = OperationDtoListToJson(operationDto.Children.Value);
                                foreach (var jsonChildOperation in jsonChildArrayObject)
                                {
                                    jsonChildArray?.Add(jsonChildOperation);
                                }
                            }
                        }
                    }

                if (jsonOperation is not null)
                {
                    jsonOperationsList.Add(jsonOperation);
                }
            });
        }

        return jsonOperationsList;
    }

    public static List<OperationDto> JsonOperationListToDto(List<JsonObject>? jsonOperations)
    {
        var operationsDtoList = new List<OperationDto>();

        if (jsonOperations != null)
        {
            // A null list gives an empty list, and items that map to null are left out.
            jsonOperations.ForEach((jsonOperation) =>
            {
                var operationDto = JsonOperationDataToDto(jsonOperation);
                if (operationDto is not null)
                {
                    operationsDtoList.Add(operationDto);
                }
            });
        }

        return operationsDtoList;
    }
}
