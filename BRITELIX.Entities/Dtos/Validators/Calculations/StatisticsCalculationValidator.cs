/*
 * Checks a statistics calculation request: a supplied X operator must be non-blank, and a supplied
 * operator list must contain at least one entry.
 */
using FluentValidation;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.Dtos.Resources;
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.Entities.Dtos.Validators.Calculations
{
    public class StatisticsCalculationValidator : AbstractValidator<StatisticsDto>
    {
        public StatisticsCalculationValidator()
        {
            RuleFor(x => x)
                .NotNull().WithMessage(ValidationErrorMessage.INVALID_DATA);

            RuleFor(x => x.OperationX.Value).NotEmpty()
                .WithMessage(ValidationExtension.GenerateMandatoryValidationMessage(ValidationErrorMessage.CALCULATION_OPERATOR_X))
                .WithErrorCode(ValidationCode.MANDATORY.GetCode())
                .When(x => x.OperationX.IsPresent);

            When(x => x.operators.IsPresent, () =>
            {
                // NotEmpty rejects a null or empty list, and the Must step repeats the zero-count
                // check and alone carries the list message and MANDATORY code.
                RuleFor(x => x.operators.Value).NotEmpty().Must(x => x?.Count != 0)
                 .WithMessage(ValidationErrorMessage.CALCULATION_OPERATOR_LIST)
                 .WithErrorCode(ValidationCode.MANDATORY.GetCode());
            });
        }
    }
}
