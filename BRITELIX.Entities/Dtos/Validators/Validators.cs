/*
 * Lets callers validate an untyped DTO by operation or calculation type. ValidatorFactory picks
 * the matching FluentValidation validator and wraps it in ValidationStrategy<TDto>, which exposes
 * a single Validate(object) method through IValidatorStrategy. A fresh validator instance is built
 * on every GetValidator call. Unknown types throw ArgumentException instead of returning null.
 */
using FluentValidation;
using FluentValidation.Results;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.Dtos.MeasurementSequence;
using BRITELIX.Entities.Dtos.Validators.Calculations;
using BRITELIX.Entities.Dtos.Validators.Operations;
using BRITELIX.Entities.Dtos.Validators.Protocols;

namespace BRITELIX.Entities.Dtos.Validators;

/// <summary>
/// Adapts a typed IValidator&lt;TDto&gt; to the object-based IValidatorStrategy so the factory can
/// return one interface for every DTO type.
/// </summary>
public class ValidationStrategy<TDto> : IValidatorStrategy
{
  private readonly IValidator<TDto> _validator;

  public ValidationStrategy(IValidator<TDto> validator)
  {
    _validator = validator;
  }

  /// <summary>
  /// The explicit cast throws InvalidCastException when dto is not a TDto. The caller must
  /// therefore pass the DTO type that matches the operation or calculation type it asked the
  /// factory for.
  /// </summary>
  public ValidationResult Validate(object dto)
  {
    return _validator.Validate((TDto)dto);
  }
}
public class ValidatorFactory
{
  public ValidatorFactory() { }
  /// <summary>
  /// Some operation types share a DTO but not a validator: FI and FI_MONO both take
  /// FluorescenceIntensityDto, and the three luminescence types all take LuminescenceDto.
  /// PLATE_KINETIC and WELL_KINETIC share both the DTO and KineticValidator.
  /// </summary>
  public IValidatorStrategy GetValidator(EnumTypes.OperationType operationType)
  {
    return operationType switch
    {
      EnumTypes.OperationType.ABF => new ValidationStrategy<AbsorbanceFilterDto>(new AbsorbanceFilterDtoValidator()),
      EnumTypes.OperationType.Abs => new ValidationStrategy<AbsorbanceSpectrometryDto>(new AbsorbanceSpectrometryValidator()),
      EnumTypes.OperationType.ABS_MONO => new ValidationStrategy<AbsorbanceMonochromatorDto>(new AbsorbanceMonochromatorValidator()),
      EnumTypes.OperationType.FI => new ValidationStrategy<FluorescenceIntensityDto>(new FluorescenceIntensityValidator()),
      EnumTypes.OperationType.FI_MONO => new ValidationStrategy<FluorescenceIntensityDto>(new FluorescenceIntensityMonochromatorValidator()),
      EnumTypes.OperationType.Lum => new ValidationStrategy<LuminescenceDto>(new LuminescenceValidator()),
      EnumTypes.OperationType.LUM_MONO => new ValidationStrategy<LuminescenceDto>(new LuminescenceMonochromatorValidator()),
      EnumTypes.OperationType.LUM_BYPASS => new ValidationStrategy<LuminescenceDto>(new LuminescenceBypassValidator()),
      EnumTypes.OperationType.DELAY => new ValidationStrategy<DelayDto>(new DelayValidator()),
      EnumTypes.OperationType.SHAKE => new ValidationStrategy<ShakeDto>(new ShakeDtoValidator()),
      EnumTypes.OperationType.PLATE_KINETIC or EnumTypes.OperationType.WELL_KINETIC => new ValidationStrategy<KineticDto>(new KineticValidator()),
      _ => throw new ArgumentException("Invalid operation type", nameof(operationType)),
    };
  }
  /// <summary>
  /// Maps each of the five handled calculation types to its own DTO and validator; any other value,
  /// including an undefined enum number, throws.
  /// </summary>
  public IValidatorStrategy GetValidator(EnumTypes.CalculationType calculationType)
  {
    return calculationType switch
    {
      EnumTypes.CalculationType.Basic => new ValidationStrategy<BasicArithmeticDto>(new BasicCalculationValidator()),
      EnumTypes.CalculationType.Blank => new ValidationStrategy<BlankCorrectionDto>(new BlankCalculationValidator()),
      EnumTypes.CalculationType.Statistic => new ValidationStrategy<StatisticsDto>(new StatisticsCalculationValidator()),
      EnumTypes.CalculationType.Kinetic_Statistics => new ValidationStrategy<KineticStatisticsDto>(new KineticStatisticsCalculationValidator()),
      EnumTypes.CalculationType.Standard_Curve => new ValidationStrategy<StandardCurveDto>(new StandardCurveCalculationValidator()),
      _ => throw new ArgumentException("Invalid calculation type", nameof(calculationType)),
    };

  }
}
