/*
 * Checks a standard-curve calculation request and validates each optional field only when it is
 * present. Titles must be non-blank and at most 255 characters long. When auto-scaling is on for
 * an axis, that axis's supplied scale limits must lie between 0 and 1000 inclusive. X-axis scale
 * failures carry the INVALID code, and Y-axis ones carry RANGE_ERROR.
 */
using FluentValidation;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.Dtos.Resources;
using BRITELIX.Entities.EnumTypes;
namespace BRITELIX.Entities.Dtos.Validators.Calculations
{
    public class StandardCurveCalculationValidator : AbstractValidator<StandardCurveDto>
    {
        public StandardCurveCalculationValidator()
        {
            RuleFor(x => x)
                            .NotNull().WithMessage(ValidationErrorMessage.INVALID_DATA);

            // Only a supplied OperationX is checked, and its message names both the operator and
            // channel X.
            RuleFor(x => x.OperationX.Value)
                .NotEmpty().WithMessage(ValidationExtension.GenerateErrorMessage(ValidationErrorMessage.CALCULATION_OPERATOR, ValidationErrorMessage.CALCULATION_CHANNEL_X))
                .When(x => x.OperationX.IsPresent).WithErrorCode(ValidationCode.MANDATORY.GetCode()).When(x => x.OperationX.IsPresent);

            When(x => x.TitleX.IsPresent, () =>
            {
                // The message and code attach only to MaximumLength, so a 256-character title
                // reports them, while a blank title gets FluentValidation's default NotEmpty
                // message.
                RuleFor(x => x.TitleX.Value).NotEmpty().MaximumLength(255).WithMessage(ValidationErrorMessage.CALCULATION_TITLE_X_MAX).WithErrorCode(ValidationCode.MANDATORY.GetCode());
            });

            When(x => x.TitleY.IsPresent, () =>
            {
                RuleFor(x => x.TitleY.Value).NotEmpty().MaximumLength(255).WithMessage(ValidationErrorMessage.CALCULATION_TITLE_Y_MAX).WithErrorCode(ValidationCode.MANDATORY.GetCode());
            });

            // Limits are checked only when auto-scaling is on, so 0 and 1000 pass and -1 fails.
            When(x => x.AutoScaleX.Value && x.MinScaleX.IsPresent, () =>
            {
                RuleFor(x => x.MinScaleX.Value).NotNull().GreaterThanOrEqualTo(0).LessThanOrEqualTo(1000).WithMessage(ValidationErrorMessage.VALUE_BETWEEN).WithErrorCode(ValidationCode.INVALID.GetCode());
            });

            When(x => x.AutoScaleX.Value && x.MaxScaleX.IsPresent, () =>
            {
                RuleFor(x => x.MaxScaleX.Value).NotNull().GreaterThanOrEqualTo(0).LessThanOrEqualTo(1000).WithMessage(ValidationErrorMessage.VALUE_BETWEEN).WithErrorCode(ValidationCode.INVALID.GetCode());
            });

            When(x => x.AutoScaleY.Value && x.MinScaleY.IsPresent, () =>
            {
                RuleFor(x => x.MinScaleY.Value).NotNull().GreaterThanOrEqualTo(0).LessThanOrEqualTo(1000).WithMessage(ValidationErrorMessage.VALUE_BETWEEN).WithErrorCode(ValidationCode.RANGE_ERROR.GetCode());
            });

            When(x => x.AutoScaleY.Value && x.MaxScaleY.IsPresent, () =>
            {
                RuleFor(x => x.MaxScaleY.Value).NotNull().GreaterThanOrEqualTo(0).LessThanOrEqualTo(1000).WithMessage(ValidationErrorMessage.VALUE_BETWEEN).WithErrorCode(ValidationCode.RANGE_ERROR.GetCode());
            });
        }
    }
}
