/*
 * Checks a fluorescence intensity DTO with FluentValidation, where each field is an optional
 * wrapper and its rules run only when the field is present. Filter IDs must be non-null,
 * measurement time must be 1 to 5000, and the allowed height depends on the measurement head
 * given.
 */
using FluentValidation;
using BRITELIX.Entities.Dtos.MeasurementSequence;
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.Entities.Dtos.Validators.Operations;

public class FluorescenceIntensityValidator : AbstractValidator<FluorescenceIntensityDto>
{
   public FluorescenceIntensityValidator()
   {
      When(x => x.FilterModule.Value?.Excitation.Value?.OpticalFilterId.IsPresent == true, () =>
      {
          // A present filter ID whose value is null fails with the MANDATORY code.
          RuleFor(x => x.FilterModule.Value!.Excitation.Value!.OpticalFilterId.Value).NotNull().WithErrorCode(ValidationCode.MANDATORY.GetCode());;
      });


      When(x => x.FilterModule.Value?.Emission.Value?.OpticalFilterId.IsPresent == true, () =>
      {
         RuleFor(x => x.FilterModule.Value!.Emission.Value!.OpticalFilterId.Value).NotNull().WithErrorCode(ValidationCode.MANDATORY.GetCode());
      });

      When(x => x.MeasurementHeight.IsPresent, ValidateMeasurementHeight);

      When(x => x.MeasurementTime.IsPresent,() =>
      {
         RuleFor(x => x.MeasurementTime.Value).NotNull().WithMessage(ValidationCode.INVALID.GetCode())
             .GreaterThanOrEqualTo(1).LessThanOrEqualTo(5000).WithMessage(ValidationCode.RANGE_ERROR.GetCode());
      });
   }

    /// <summary>
    /// Called inside the MeasurementHeight.IsPresent condition, so every rule here is skipped when
    /// no height is given; without a head only the null check applies.
    /// </summary>
    private void ValidateMeasurementHeight()
    {
        RuleFor(x => x.MeasurementHeight.Value!).NotNull();

        When(x => x.MeasurementHead.IsPresent && x.MeasurementHead.Value == EnumTypes.MeasurementHeadType.TOP, () =>
        {
             // With TOP, a height of 20.0 passes and 20.5 fails.
             RuleFor(x => x).Must(x => x.MeasurementHeight.Value >= 0.0 && x.MeasurementHeight.Value <= 20.0)
                .WithMessage(ValidationCode.RANGE_ERROR.GetCode());
        });

        When(x => x.MeasurementHead.IsPresent && x.MeasurementHead.Value == EnumTypes.MeasurementHeadType.BOTTOM, () =>
        {
             // With BOTTOM, -0.5 passes though TOP rejects it, and 5.5 fails.
             RuleFor(x => x).Must(x => x.MeasurementHeight.Value >= -1.0 && x.MeasurementHeight.Value <= 5.0)
                    .WithMessage(ValidationCode.RANGE_ERROR.GetCode());
        });
    }
}
