/*
 * Pairs a string id with an untyped data object, both set by the constructor.
 */
namespace BRITELIX.Entities.Dtos.Calculations.RequestResponse;

public class DataSet
{
    public string Id { get; set; }
    public object Data { get; set; }
    public DataSet(string id, object data)
    {
        Id = id;
        Data = data;
    }
}
