/*
 * Request envelope: a Guid id, a method name and untyped parameters.
 */
namespace BRITELIX.Entities.Dtos.Calculations.RequestResponse;

public class RequestPayload
{
    public Guid Id { get; set; }
    public string Method { get; set; }
    public object Params { get; set; }
}
