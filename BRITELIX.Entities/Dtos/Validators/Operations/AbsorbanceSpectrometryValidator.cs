/*
 * Validates an absorbance spectrometry request, applying rules only to excitation scans. A
 * measurement time that is present must fall from 1 to 5000, and an excitation filter id that is
 * present must not be empty.
 */
using FluentValidation;
using BRITELIX.Entities.Dtos.MeasurementSequence;

namespace BRITELIX.Entities.Dtos.Validators.Operations;

public class AbsorbanceSpectrometryValidator : AbstractValidator<AbsorbanceSpectrometryDto>
{
    public AbsorbanceSpectrometryValidator()
    {
        When(x =>
                x.MeasurementTime.IsPresent &&
                x.MeasurementType.Value.GetValueOrDefault() == EnumTypes.MeasurementType.EXCITATION_SCAN,
            () =>
            {
                RuleFor(x => x.MeasurementTime.Value)
                    .NotNull()
                    .GreaterThanOrEqualTo(1)
                    .LessThanOrEqualTo(5000)
                    .WithErrorCode(EnumTypes.ValidationCode.RANGE_ERROR.GetCode());
            });
        // The null-conditional access guards the module and the excitation before OpticalFilterId
        // is read, which lets the rule dereference them with null-forgiving operators.
        When(x =>
                x.FilterModule.Value?.Excitation.Value?.OpticalFilterId != null &&
                x.FilterModule.Value.Excitation.Value.OpticalFilterId.IsPresent &&
                x.MeasurementType.Value.GetValueOrDefault() == EnumTypes.MeasurementType.EXCITATION_SCAN,
            () =>
            {
                // Rejects a null, blank or default id, reported with the MANDATORY code.
                RuleFor(x => x.FilterModule.Value!.Excitation.Value!.OpticalFilterId.Value)
                    .NotEmpty()
                    .WithErrorCode(EnumTypes.ValidationCode.MANDATORY.GetCode());
            });
    }
}
