/*
 * Checks a kinetic DTO with FluentValidation, applying each rule only when its optional field is
 * present: the iteration count must be 1 to 10000, and the cycle time must be from zero up to a
 * fixed maximum in milliseconds.
 */
using FluentValidation;
using BRITELIX.Entities.Dtos.MeasurementSequence;
using BRITELIX.Entities.Dtos.Resources;
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.Entities.Dtos.Validators.Operations;

public class KineticValidator : AbstractValidator<KineticDto>
{
    /// <summary>
    /// 550 h 59 min 59 s is 1,983,599 s, so the limit is 1,983,599,000 ms.
    /// </summary>
    private static readonly long MaxCycleTimeInMilliseconds = (long)new TimeSpan(550, 59, 59).TotalMilliseconds;

    public KineticValidator()
    {

        When(x => x.NumberOfIterations.IsPresent, () => {
            RuleFor(x => x.NumberOfIterations.Value)
                .GreaterThanOrEqualTo(1)
                .LessThanOrEqualTo(10000)
                .WithMessage(ValidationErrorMessage.VALUE_BETWEEN)
                .WithErrorCode(ValidationCode.RANGE_ERROR.GetCode());
        });

        When(x => x.CycleTime.IsPresent, () => {
            RuleFor(x => x.CycleTime.Value)
            .GreaterThanOrEqualTo(0)
            .LessThanOrEqualTo(MaxCycleTimeInMilliseconds)
            .WithMessage(x => ValidationErrorMessage.KINETIC_CYCLE_TIME_START + MaxCycleTimeInMilliseconds.ToString() + " " + ValidationErrorMessage.KINETIC_CYCLE_TIME_END);
        });
    }
}
