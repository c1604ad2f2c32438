/*
 * ErrorDetails pairs an optional id with an Error; PyReaderErrorHandler.Handle reads that Error's
 * Code and Message.
 */
namespace BRITELIX.Entities.Dtos.PyReaderResponses;

public class ErrorDetails
{
    public Guid? Id { get; set; }
    public Error? Error { get; set; }
}

public class Error
{
    public string? Code { get; set; }
    public string? Message { get; set; }
    public int Rpccode { get; set; }
}
