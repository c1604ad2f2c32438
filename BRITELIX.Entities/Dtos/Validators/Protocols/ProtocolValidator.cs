/*
 * Validates a ProtocolDto with FluentValidation, choosing which rules run from the workflow mode
 * and protocol step passed to the constructor. On the GENERAL and Run_Protocol steps it checks
 * name, plate format and plate type. For Save and ProtocolList these checks always run; for Patch
 * they run only when that PartialType field is present. Description is length-checked whenever
 * present, and the PLATE_MAP step adds plate map rules.
 */
using FluentValidation;
using BRITELIX.Entities.Dtos.Resources;
using System.Linq;

namespace BRITELIX.Entities.Dtos.Validators.Protocols;

/// <summary>
/// validates the general, run and plate map steps of a protocol 
/// </summary>
public class ProtocolValidator : AbstractValidator<ProtocolDto>
{
  /// <summary>
  /// Accepts only the listed well counts, so 96 passes while 100 or 0 fails.
  /// </summary>
  private bool BeValidPlateFormat(int plateFormat)
  {
    int[] validPlateFormats = new int[] { 6, 12, 24, 48, 96, 384, 1536 };
    return validPlateFormats.Contains(plateFormat);
  }

  public ProtocolValidator(EnumTypes.WorkFlowMode operationType, EnumTypes.ProtocolStep protocolStep)
  {
    var isGeneral = protocolStep == EnumTypes.ProtocolStep.GENERAL;
    var isRunProtocol = protocolStep == EnumTypes.ProtocolStep.Run_Protocol;
    var isPlateMap = protocolStep == EnumTypes.ProtocolStep.PLATE_MAP;
    RuleFor(x => x).NotNull().WithMessage("Invalid data");

    // In Patch mode an absent Name skips the rule, so a partial update need not resend it; on
    // other steps the name is not checked at all.
    RuleFor(x => x.Name.Value)
      .NotEmpty()
      .Length(3, 50)
       .When(i => (operationType == EnumTypes.WorkFlowMode.Save || operationType == EnumTypes.WorkFlowMode.ProtocolList || (operationType == EnumTypes.WorkFlowMode.Patch && i.Name.IsPresent))
      && (isGeneral || isRunProtocol))
      .WithMessage(ValidationErrorMessage.PROTOCOL_NAME)
      .WithErrorCode(EnumTypes.ValidationCode.MANDATORY.GetCode());

    RuleFor(x => x.PlateFormat.Value)
        .Must(BeValidPlateFormat)
       .When(i => (operationType == EnumTypes.WorkFlowMode.Save || operationType == EnumTypes.WorkFlowMode.ProtocolList || (operationType == EnumTypes.WorkFlowMode.Patch && i.PlateFormat.IsPresent))
      && (isGeneral || isRunProtocol))
        .WithMessage(ValidationErrorMessage.PROTOCOL_PLATE_FORMAT);

    RuleFor(x => x.PlateType.Value)
      .NotNull()
     .When(i => (operationType == EnumTypes.WorkFlowMode.Save || operationType == EnumTypes.WorkFlowMode.ProtocolList || (operationType == EnumTypes.WorkFlowMode.Patch && i.PlateType.IsPresent))
      && (isGeneral || isRunProtocol))
      .WithMessage(ValidationErrorMessage.PROTOCOL_PLATE_TYPE);

    RuleFor(x => x.Description.Value)
      .MaximumLength(1000)
      .When(i => i.Description.IsPresent)
      .WithMessage("Description should be less than 1000");

    // Here Patch counts without any IsPresent check, so on the PLATE_MAP step a patch must always
    // carry a valid plate map.
    When(i => (operationType == EnumTypes.WorkFlowMode.Save || operationType == EnumTypes.WorkFlowMode.ProtocolList || operationType == EnumTypes.WorkFlowMode.Patch)
    && isPlateMap, () =>
    {
      RuleFor(x => x.PlateMap.Value)
     .NotNull()
     .WithMessage("PlateMap is Mandatory");

      // The null-conditional makes a null plate map fail this rule too, so a missing map reports
      // both this message and the NotNull one.
      RuleFor(x => x.PlateMap.Value)
         .Must(i => i?.PlateType.Value != null)
         .WithMessage("PlateType details missing");

      RuleFor(x => x.PlateMap.Value)
        .Must(IsValidSampleGroup)
        .WithMessage("PlateMap=required");
    });

  }
  /// <summary>
  /// Returns true only when DefinedSampleGroups holds at least one non-null group whose Type.Value
  /// is not the zero enum value. A null map or null list gives false. For example, groups [null,
  /// Type 0] give false, while adding one group of any non-zero type gives true.
  /// </summary>
  private bool IsValidSampleGroup(PlateMapDto plateMapDto)
  {
    bool isValid = false;
    var sampleGroups = plateMapDto?.DefinedSampleGroups.Value;
    if (sampleGroups != null && sampleGroups.Count >= 1)
    {
      isValid = sampleGroups.Any(sampleGroup => sampleGroup != null && sampleGroup.Type.Value != 0);
    }

    return isValid;
  }

}
