/*
 * Checks a delay's Duration only when it is present, requiring a whole, non-NaN number of
 * milliseconds that lies between the configured minimum and maximum delay.
 */
using BRITELIX.Entities.EnumTypes;
using FluentValidation;
using BRITELIX.Entities.Dtos.Resources;

namespace BRITELIX.Entities.Dtos.Validators.Operations;
public class DelayValidator : AbstractValidator<MeasurementSequence.DelayDto>
{
    public DelayValidator()
    {
        When(x => x.Duration.IsPresent, () =>
        {
            // Fractional values fail this rule: for example, 2.5 % 1 is 0.5, not 0. This rule and
            // the range rule below are evaluated separately, so one value can report errors from
            // both.
            RuleFor(x => x.Duration.Value)
                .Must(value => !double.IsNaN(value) && value % 1 == 0)
                .WithState(_ => ValidationCode.INVALID)
                .WithMessage(ValidationErrorMessage.NOT_A_NUMBER);
            RuleFor(x => x.Duration.Value)
                .NotNull()
                .GreaterThanOrEqualTo(OperationConstants.MIN_DELAY_TIME_MILLIS)
                .LessThanOrEqualTo(OperationConstants.MAX_DELAY_TIME_MILLIS)
                .WithErrorCode(ValidationCode.RANGE_ERROR.GetCode());
        });
    }
}
