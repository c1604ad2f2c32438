/*
 * Checks a BasicArithmeticDto whose fields are optional wrappers that expose IsPresent and Value.
 * Each operation must be non-null when it is present. When an operation equals
 * "user-defined-value" and its matching value is present, that value must be non-empty. If it is
 * also non-empty, it must parse to a number from 0 to 1e16. The range checks and the required
 * checks sit under separate conditions, so an empty string gets only the "required" message and is
 * never parsed.
 */
using System;
using FluentValidation;
using BRITELIX.Entities.Dtos.Resources;
using BRITELIX.Entities.Dtos.Calculations;

namespace BRITELIX.Entities.Dtos.Validators.Calculations
{
    public class BasicCalculationValidator : AbstractValidator<BasicArithmeticDto>
    {
        public BasicCalculationValidator()
        {

            RuleFor(x => x).NotNull().WithMessage(ValidationErrorMessage.INVALID_DATA);
            When(x => x.OperationX.IsPresent, () =>
            {
                RuleFor(x => x.OperationX.Value).NotNull().WithMessage("OperationX: Invalid");

            });

            When(x => x.OperationY.IsPresent, () =>
            {
                RuleFor(x => x.OperationY.Value).NotNull().WithMessage("OperationY: Invalid");
            });

            // The range check runs only for a present, non-empty ValueX paired with the
            // user-defined operation. An empty string is left to the required rule further down.
            When(x =>
            {
                if (x.ValueX.IsPresent)
                {
                    if (x.OperationX.Value == "user-defined-value")
                    {
                        return (!string.IsNullOrEmpty(x.ValueX.Value));
                    }
                }
                return false;
            }, () =>
            {
                RuleFor(x => ToDoubleOrNaN(x.ValueX.Value)).GreaterThanOrEqualTo(0).WithMessage(ValidationErrorMessage.GREATER_THAN)
                                                              .LessThanOrEqualTo(10000000000000000).WithMessage(ValidationErrorMessage.LESS_THAN);
            });

            When(x =>
            {
                if (x.ValueY.IsPresent)
                {
                    if (x.OperationY.Value == "user-defined-value")
                    {
                        return (!string.IsNullOrEmpty(x.ValueY.Value));
                    }
                }
                return false;
            }, () =>
            {
                RuleFor(x => ToDoubleOrNaN(x.ValueY.Value)).GreaterThanOrEqualTo(0).WithMessage(ValidationErrorMessage.GREATER_THAN)
                                                              .LessThanOrEqualTo(10000000000000000).WithMessage(ValidationErrorMessage.LESS_THAN);
            });

            // This uses the same trigger as the range rule but does not require the value to be
            // non-empty. It therefore catches an empty string that the range rule skips.
            When(x => x.ValueX.IsPresent && x.OperationX.Value == "user-defined-value", () =>
            {
                RuleFor(x => x.ValueX.Value)
                     .NotEmpty()
                     .WithMessage("valueX: required");
            });

            When(x => x.ValueY.IsPresent && x.OperationY.Value == "user-defined-value", () =>
            {
                RuleFor(x => x.ValueY.Value)
                     .NotEmpty()
                     .WithMessage("valueY: required");
            });



        }

        /// <summary>
        /// Parsing follows double.TryParse with the current culture. A failed parse returns NaN
        /// instead of throwing, so the comparison rules report the error.
        /// </summary>
        private static double ToDoubleOrNaN(string value)
        {
            double parsed;
            return double.TryParse(value, out parsed) ? parsed : double.NaN;
        }
    }
}
