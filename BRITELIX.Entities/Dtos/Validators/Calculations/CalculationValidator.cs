/*
 * Checks a CalculationDto: the whole object must be non-null, and a present DisplayName must be
 * non-empty and at most 1000 characters long.
 */
using FluentValidation;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.Dtos.Resources;

using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.Entities.Dtos.Validators.Calculations
{
    public class CalculationValidator : AbstractValidator<CalculationDto>

    {
        public CalculationValidator()
        {
            RuleFor(x => x).NotNull().WithMessage(ValidationErrorMessage.INVALID_DATA);


            // The When applies to the whole chain, so an absent DisplayName skips every check.
            // WithMessage and WithErrorCode attach only to the last rule, MaximumLength.
            RuleFor(x => x.DisplayName.Value)
                .NotEmpty()
                .MinimumLength(1)
                .MaximumLength(1000)
                .When(x => x.DisplayName.IsPresent)
                .WithMessage(ValidationErrorMessage.CALCULATION_DISPLAY_NAME_MAX_LENGTH)
                .WithErrorCode(ValidationCode.MANDATORY.GetCode());
        }
    }
}
