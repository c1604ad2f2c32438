/*
 * Response item: an id that starts empty, and a Data list that stays null until assigned.
 */
namespace BRITELIX.Entities.Dtos.Calculations.RequestResponse;

public class ResponseResultData
{
    public string Id { get; set; } = string.Empty;
    public List<object> Data { get; set; }
}
