/*
 * Checks a BlankCorrectionDto: OperationX must be non-null whenever valueX is present, and
 * non-empty whenever OperationX itself is present.
 */
using FluentValidation;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.Dtos.Resources;
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.Entities.Dtos.Validators.Calculations
{
    public class BlankCalculationValidator : AbstractValidator<BlankCorrectionDto>
    {
        public BlankCalculationValidator()
        {
            RuleFor(x => x).NotNull().WithMessage(ValidationErrorMessage.INVALID_DATA);
            When(x => x.valueX.IsPresent, () => { RuleFor(x => x.OperationX.Value).NotNull().WithMessage("OperationX: Invalid"); });

            // Only this non-empty check carries the MANDATORY error code; the null check above
            // uses a fixed message instead.
            RuleFor(x => x.OperationX.Value).NotEmpty().When(x => x.OperationX.IsPresent)
               .WithErrorCode(ValidationCode.MANDATORY.GetCode());
        }
    }
}
