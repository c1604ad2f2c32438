/*
 * Validates an operation DTO, which must be non-null. Unless the operation is a shake or a delay,
 * a present display name must be non-empty and at most 1000 characters. A present child list must
 * hold at least one entry.
 */
using ErrorOr;
using FluentValidation;
using FluentValidation.Results;
using BRITELIX.ErrorLogger;
using BRITELIX.Entities.Dtos.MeasurementSequence;
using BRITELIX.Entities.Dtos.Resources;

namespace BRITELIX.Entities.Dtos.Validators.Operations;

public class OperationValidator : AbstractValidator<OperationDto>
{
    public OperationValidator()
    {
        RuleFor(x => x)
            .NotNull()
            .WithMessage(ValidationErrorMessage.INVALID_DATA);

        When(x => x.Type.Value != EnumTypes.OperationType.SHAKE
             && x.Type.Value != EnumTypes.OperationType.DELAY
             && x.DisplayName.IsPresent, () =>
        {
            RuleFor(x => x.DisplayName.Value)
                .NotEmpty()
                .MaximumLength(1000)
                .WithMessage(ValidationErrorMessage.OPERATION_DISPLAY_NAME_REQUIRED)
                .WithErrorCode(EnumTypes.ValidationCode.MANDATORY.GetCode());
        });


        When(x => x.Children.IsPresent, () =>
        {
            RuleFor(x => x.Children.Value)
                .Must(value => value?.Count >= 1)
                .WithMessage("Kinetic operation must have at least one child.")
                .WithErrorCode(EnumTypes.ValidationCode.INVALID.GetCode());
        });
    }
}
