/*
 * Validates an absorbance monochromator request with FluentValidation. Each group of rules runs
 * only when its When condition holds, so an optional field that is absent is never checked. The
 * spectrum limits apply only to excitation scans, and the wavelength check needs a mode plus a
 * full filter-module path.
 */
using FluentValidation;
using BRITELIX.Entities.Dtos.MeasurementSequence;
using BRITELIX.Entities.Dtos.Optics;
using BRITELIX.Entities.Dtos.Resources;

namespace BRITELIX.Entities.Dtos.Validators.Operations;

public class AbsorbanceMonochromatorValidator : AbstractValidator<AbsorbanceMonochromatorDto>
{
    public AbsorbanceMonochromatorValidator()
    {
        // Allows 1 to 5000. The RANGE_ERROR code attaches only to the upper-bound check, because
        // FluentValidation options apply to the rule just before them.
        When(x => x.MeasurementTime.IsPresent, () =>
        {
            RuleFor(x => x.MeasurementTime.Value)
                .NotEmpty()
                .GreaterThanOrEqualTo(1)
                .LessThanOrEqualTo(5000)
                .WithErrorCode(EnumTypes.ValidationCode.RANGE_ERROR.GetCode());
        });
        // Height may be 0 to 20. The INVALID_DATA message replaces only the upper-bound failure
        // text.
        When(x => x.MeasurementHeight.IsPresent, () =>
        {
            RuleFor(x => x.MeasurementHeight!.Value!)
                .NotNull()
                .GreaterThanOrEqualTo(0)
                .LessThanOrEqualTo(20)
                .WithMessage(ValidationErrorMessage.INVALID_DATA);
        });
        // The spectrum limits are enforced only for excitation scans. The maximum's floor of 231
        // sits one above the minimum's floor of 230.
        When(x => x.MeasurementType.IsPresent && x.MeasurementType.Value.GetValueOrDefault() == EnumTypes.MeasurementType.EXCITATION_SCAN, () =>
        {
            RuleFor(x => x.MinimumSpectrum.Value)
                .NotNull()
                .GreaterThanOrEqualTo(230)
                .LessThanOrEqualTo(1000)
                .WithErrorCode(EnumTypes.ValidationCode.RANGE_ERROR.GetCode());
            RuleFor(x => x.MaximumSpectrum.Value)
                .NotNull()
                .GreaterThanOrEqualTo(231)
                .LessThanOrEqualTo(1000)
                .WithErrorCode(EnumTypes.ValidationCode.RANGE_ERROR.GetCode());
        });
        // The null-conditional chain confirms that the module, the excitation and the wavelength
        // exist, so the rule's null-forgiving access cannot throw.
        When(x =>
                x.Mode.IsPresent &&
                x.FilterModule.Value?.Excitation.Value?.CentralWavelength.Value != null &&
                x.FilterModule.Value?.Excitation.Value?.CentralWavelength.IsPresent == true,
            () =>
            {
                RuleFor(x => x.FilterModule.Value!.Excitation.Value!.CentralWavelength.Value)
                    .GreaterThanOrEqualTo(230)
                    .LessThanOrEqualTo(1000)
                    .WithErrorCode(EnumTypes.ValidationCode.RANGE_ERROR.GetCode());
            });
    }
}
