/*
 * Validates an auto-export request's file name against the workflow mode the validator is built
 * with.
 */
using FluentValidation;
using BRITELIX.Entities.Dtos.Exports;
using BRITELIX.Entities.Dtos.Resources;

namespace BRITELIX.Entities.Dtos.Validators.AutoExports
{
    public class AutoExportValidator : AbstractValidator<AutoExportDto>
    {
        public AutoExportValidator(EnumTypes.WorkFlowMode operationType)
        {
            // Save always requires a non-blank name, Patch checks the name only when it is
            // supplied, and any other mode skips the rule.
            RuleFor(x => x.FileName).NotEmpty()
                .WithMessage(ValidationErrorMessage.AUTO_EXPORT_FILE_NAME)
                .WithErrorCode(EnumTypes.ValidationCode.MANDATORY.GetCode())
                .When(x => (x.FileName.IsPresent && operationType == EnumTypes.WorkFlowMode.Patch) ||
                          operationType == EnumTypes.WorkFlowMode.Save);
        }
    }
}
