using FluentValidation.Results;
using BRITELIX.Entities.Dtos;

namespace BRITELIX.Entities.Interfaces;

/// <summary>
/// ValidateData here yields a FluentValidation result. TransformToFirmwareJson produces the JSON
/// that firmware compiles into measurement data.
/// </summary>
public interface IOperation
{
    /// <summary>
    /// Validate the data in the implemented operation class
    /// </summary>
    ValidationResult ValidateData();

    /// <summary>
    /// Deserialize the body into operation class implemented
    /// More details regarding polymorphism are on this link: https://www.newtonsoft.com/json/help/html/SerializePolymorphic.htm 
    /// </summary>
    OperationDto DeserializeOperationData();

    /// <summary>
    /// Transform the operation data into JSON to compile measurement data on firmware
    /// </summary>
    string TransformToFirmwareJson();
}
