/*
 * Checks a KineticStatisticsDto: OperationX must be non-empty when present, and a present
 * operators list must contain at least one entry.
 */
using FluentValidation;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.Dtos.Resources;
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.Entities.Dtos.Validators.Calculations
{
    public class KineticStatisticsCalculationValidator : AbstractValidator<KineticStatisticsDto>
    {
        public KineticStatisticsCalculationValidator()
        {
            RuleFor(x => x).NotNull().WithMessage(ValidationErrorMessage.INVALID_DATA);

            RuleFor(x => x.OperationX.Value).NotEmpty().When(x => x.OperationX.IsPresent)
               .WithErrorCode(ValidationCode.MANDATORY.GetCode());

            When(x => x.operators.IsPresent, () =>
            {
                // NotEmpty rejects a null or empty list under its default message. The Must rule,
                // which carries the MANDATORY code and the operator-list message, fails only on a
                // non-null list with Count 0.
                RuleFor(x => x.operators.Value).NotEmpty().Must(x => x?.Count != 0)
                        .WithErrorCode(ValidationCode.MANDATORY.GetCode())
                        .WithMessage(ValidationErrorMessage.CALCULATION_OPERATOR_LIST);
            });



        }
    }
}
