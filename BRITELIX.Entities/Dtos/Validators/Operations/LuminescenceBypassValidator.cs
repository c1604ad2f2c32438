/*
 * Checks the optional measurement settings of a luminescence DTO. Each rule runs only when its
 * field is present, so absent fields pass, and the allowed height range depends on which
 * measurement head is set.
 */
using FluentValidation;
using BRITELIX.Entities.Dtos.MeasurementSequence;

namespace BRITELIX.Entities.Dtos.Validators.Operations
{
    public class LuminescenceBypassValidator : AbstractValidator<LuminescenceDto>
    {
        public LuminescenceBypassValidator()
        {
            // Time must lie in 1 to 5000 inclusive, so 0 or 5001 fails.
            When(x => x.MeasurementTime.IsPresent, () =>
            {
                RuleFor(x => x.MeasurementTime.Value)
                    .NotEmpty()
                    .GreaterThanOrEqualTo(1)
                    .LessThanOrEqualTo(5000)
                    .WithErrorCode(EnumTypes.ValidationCode.RANGE_ERROR.GetCode());
            });

            When(x => x.MeasurementHeight.IsPresent, () =>
            {
                RuleFor(x => x.MeasurementHeight.Value).NotNull();

                // These head checks run only when height is present too; any other head value gets
                // only the not-null check. For example, height 10 passes for TOP but fails for
                // BOTTOM, and -1 passes only for BOTTOM.
                When(x => x.MeasurementHead.IsPresent && x.MeasurementHead.Value == EnumTypes.MeasurementHeadType.TOP, () =>
                {
                    // The rule targets the whole DTO so the predicate can read both fields.
                    RuleFor(x => x)
                        .Must(x => x.MeasurementHeight.Value >= 0 && x.MeasurementHeight.Value <= 20)
                        .WithMessage("MeasurementHeight must be between 0 and 20 for TOP head.")
                        .WithErrorCode(EnumTypes.ValidationCode.RANGE_ERROR.GetCode());
                });

                When(x => x.MeasurementHead.IsPresent && x.MeasurementHead.Value == EnumTypes.MeasurementHeadType.BOTTOM, () =>
                {
                    RuleFor(x => x)
                        .Must(x => x.MeasurementHeight.Value >= -1 && x.MeasurementHeight.Value <= 5)
                        .WithMessage("MeasurementHeight must be between -1 and 5 for BOTTOM head.")
                        .WithErrorCode(EnumTypes.ValidationCode.RANGE_ERROR.GetCode());
                });
            });
        }
    }
}
