/*
 * Validates a plate type request against the workflow mode passed at construction. In Save mode
 * every field is required, while in Patch mode a field is checked only when the request includes
 * it, so a partial update can omit fields but cannot send a supplied one as null, or the name as
 * empty. For any other mode every condition is false and no rule fires. Each rule reads the
 * wrapped Value of its field and reports the shared required message.
 */
using FluentValidation;

using BRITELIX.Entities.Dtos.Resources;
using BRITELIX.Entities.Extensions;


using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.Entities.Dtos.Validators.PlateType
{
    public class PlateTypeValidator : AbstractValidator<PlateTypeDto>
    {
        /// <summary>
        /// The mode is captured by every condition closure, so one instance validates for a single
        /// mode; checking the same request under another mode needs a new validator.
        /// </summary>
        public PlateTypeValidator(EnumTypes.WorkFlowMode operationType)
        {
            // Unlike the other fields, the name uses NotEmpty, so an empty or whitespace-only
            // string fails as well as null, and it alone carries the mandatory error code.
            // Example: in Patch mode with Name present and set to an empty string, the condition
            // is true and validation fails; with Name absent the rule is skipped.
            RuleFor(x => x.Name.Value)
                .NotEmpty()
                .When(x => (x.Name.IsPresent && operationType == EnumTypes.WorkFlowMode.Patch) || operationType == EnumTypes.WorkFlowMode.Save)
                .WithMessage(ValidationErrorMessage.IS_REQUIRED).WithErrorCode(EnumTypes.ValidationCode.MANDATORY.GetCode());

            // NotNull rejects only null, not zero or other default values; the
            // Save-or-present-in-Patch condition here is repeated for each remaining field.
            RuleFor(x => x.Height.Value).NotNull()
                .When(i => operationType == EnumTypes.WorkFlowMode.Save || (operationType == EnumTypes.WorkFlowMode.Patch && i.Height.IsPresent))
                .WithMessage(ValidationErrorMessage.IS_REQUIRED);

            RuleFor(x => x.FlangeHeight.Value).NotNull()
                .When(i => operationType == EnumTypes.WorkFlowMode.Save || (operationType == EnumTypes.WorkFlowMode.Patch && i.FlangeHeight.IsPresent))
                .WithMessage(ValidationErrorMessage.IS_REQUIRED);

            RuleFor(x => x.WellSpacing.Value).NotNull()
                .When(i => operationType == EnumTypes.WorkFlowMode.Save || (operationType == EnumTypes.WorkFlowMode.Patch && i.WellSpacing.IsPresent))
                .WithMessage(ValidationErrorMessage.IS_REQUIRED);

            RuleFor(x => x.WellShapeTop.Value).NotNull()
                .When(i => operationType == EnumTypes.WorkFlowMode.Save || (operationType == EnumTypes.WorkFlowMode.Patch && i.WellShapeTop.IsPresent))
                .WithMessage(ValidationErrorMessage.IS_REQUIRED);

            RuleFor(x => x.WellShapeBottom.Value).NotNull()
                .When(i => operationType == EnumTypes.WorkFlowMode.Save || (operationType == EnumTypes.WorkFlowMode.Patch && i.WellShapeBottom.IsPresent))
                .WithMessage(ValidationErrorMessage.IS_REQUIRED);

            RuleFor(x => x.WellDepth.Value).NotNull()
                .When(i => operationType == EnumTypes.WorkFlowMode.Save || (operationType == EnumTypes.WorkFlowMode.Patch && i.WellDepth.IsPresent))
                .WithMessage(ValidationErrorMessage.IS_REQUIRED);

            RuleFor(x => x.WellVolume.Value).NotNull()
                .When(i => operationType == EnumTypes.WorkFlowMode.Save || (operationType == EnumTypes.WorkFlowMode.Patch && i.WellVolume.IsPresent))
                .WithMessage(ValidationErrorMessage.IS_REQUIRED);

            RuleFor(x => x.WellDiameterTop.Value).NotNull()
                .When(i => operationType == EnumTypes.WorkFlowMode.Save || (operationType == EnumTypes.WorkFlowMode.Patch && i.WellDiameterTop.IsPresent))
                .WithMessage(ValidationErrorMessage.IS_REQUIRED);

            // The four corner wells are checked per coordinate, X and Y separately, so a Patch can
            // update one coordinate of a corner without sending the other.
            RuleFor(x => x.CornerWell1X.Value).NotNull()
                .When(i => operationType == EnumTypes.WorkFlowMode.Save || (operationType == EnumTypes.WorkFlowMode.Patch && i.CornerWell1X.IsPresent))
                .WithMessage(ValidationErrorMessage.IS_REQUIRED);

            RuleFor(x => x.CornerWell1Y.Value).NotNull()
                .When(i => operationType == EnumTypes.WorkFlowMode.Save || (operationType == EnumTypes.WorkFlowMode.Patch && i.CornerWell1Y.IsPresent))
                .WithMessage(ValidationErrorMessage.IS_REQUIRED);

            RuleFor(x => x.CornerWell2X.Value).NotNull()
                .When(i => operationType == EnumTypes.WorkFlowMode.Save || (operationType == EnumTypes.WorkFlowMode.Patch && i.CornerWell2X.IsPresent))
                .WithMessage(ValidationErrorMessage.IS_REQUIRED);

            RuleFor(x => x.CornerWell2Y.Value).NotNull()
                .When(i => operationType == EnumTypes.WorkFlowMode.Save || (operationType == EnumTypes.WorkFlowMode.Patch && i.CornerWell2Y.IsPresent))
                .WithMessage(ValidationErrorMessage.IS_REQUIRED);

            RuleFor(x => x.CornerWell3X.Value).NotNull()
                .When(i => operationType == EnumTypes.WorkFlowMode.Save || (operationType == EnumTypes.WorkFlowMode.Patch && i.CornerWell3X.IsPresent))
                .WithMessage(ValidationErrorMessage.IS_REQUIRED);

            RuleFor(x => x.CornerWell3Y.Value).NotNull()
                .When(i => operationType == EnumTypes.WorkFlowMode.Save || (operationType == EnumTypes.WorkFlowMode.Patch && i.CornerWell3Y.IsPresent))
                .WithMessage(ValidationErrorMessage.IS_REQUIRED);

            RuleFor(x => x.CornerWell4X.Value).NotNull()
                .When(i => operationType == EnumTypes.WorkFlowMode.Save || (operationType == EnumTypes.WorkFlowMode.Patch && i.CornerWell4X.IsPresent))
                .WithMessage(ValidationErrorMessage.IS_REQUIRED);

            // Like the others, this last rule runs independently: FluentValidation evaluates all
            // rules and collects every failure rather than stopping at the first.
            RuleFor(x => x.CornerWell4Y.Value).NotNull()
                .When(i => operationType == EnumTypes.WorkFlowMode.Save || (operationType == EnumTypes.WorkFlowMode.Patch && i.CornerWell4Y.IsPresent))
                .WithMessage(ValidationErrorMessage.IS_REQUIRED);
        }
    }
}
