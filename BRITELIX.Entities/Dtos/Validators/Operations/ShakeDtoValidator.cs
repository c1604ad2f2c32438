/*
 * Validates a shake DTO's duration, when present, with two independent rules, so one value can
 * fail both: it must be a whole number, and it must lie above zero and up to the maximum shake
 * time in milliseconds.
 */
using FluentValidation;
using BRITELIX.Entities.Dtos.MeasurementSequence;
using BRITELIX.Entities.Dtos.Resources;

namespace BRITELIX.Entities.Dtos.Validators.Operations;

public class ShakeDtoValidator : AbstractValidator<ShakeDto>
{
    public ShakeDtoValidator()
    {
        When(x => x.Duration.IsPresent, () =>
        {
            RuleFor(x => x.Duration.Value)
                .Must(value =>
                {
                    // A remainder of 0 means a whole number: 1500 passes, while 1500.5 fails with
                    // a remainder of 0.5.
                    if (double.IsNaN(value) || value % 1 != 0)
                    {
                        return false;
                    }

                    return true;
                })
                .WithMessage(ValidationErrorMessage.NOT_A_NUMBER)
                .WithState(_ => EnumTypes.ValidationCode.INVALID);

            RuleFor(x => x.Duration.Value)
                .NotNull()
                .GreaterThan(0d)
                .LessThanOrEqualTo(OperationConstants.MAX_SHAKE_TIME_MILLIS)
                .WithErrorCode(EnumTypes.ValidationCode.RANGE_ERROR.GetCode());
        });
    }
}
