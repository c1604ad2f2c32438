/*
 * Validates a luminescence DTO whose fields are optional wrappers, so each rule runs only when its
 * field is marked present. The constructor registers conditional rules for measurement time,
 * measurement height, the emission wavelength and, for dual-emission measurement types, a second
 * emission wavelength. Each private helper runs inside the When scope it is passed to, so its
 * rules share that condition.
 */
using FluentValidation;
using BRITELIX.Entities.Dtos.MeasurementSequence;
using BRITELIX.Entities.Dtos.Optics;

#nullable disable

namespace BRITELIX.Entities.Dtos.Validators.Operations;

public class LuminescenceMonochromatorValidator : AbstractValidator<LuminescenceDto>
{
    public LuminescenceMonochromatorValidator()
    {
        // Time must lie within 1 to 5000 inclusive. WithErrorCode attaches only to the upper-bound
        // check.
        When(x => x.MeasurementTime.IsPresent,
            () => RuleFor(x => x.MeasurementTime.Value)
                    .NotEmpty().GreaterThanOrEqualTo(1d).LessThanOrEqualTo(5000d).WithErrorCode(EnumTypes.ValidationCode.RANGE_ERROR.GetCode()));

        When(x => x.MeasurementHeight.IsPresent, MeasurementHeightRules);

        // The null-conditional chain makes this condition false when FilterModule or Emission
        // holds null, so the rule below never dereferences a missing module.
        When(x => x.FilterModule.Value?.Emission.Value?.CentralWavelength.IsPresent == true,
            () => RuleFor(x => x.FilterModule.Value.Emission.Value.CentralWavelength.Value)
                    .NotNull().WithMessage(EnumTypes.ValidationCode.INVALID.GetCode()).GreaterThanOrEqualTo(230d).LessThanOrEqualTo(1000d).WithMessage(EnumTypes.ValidationCode.RANGE_ERROR.GetCode()));

        When(x => x.MeasurementType.IsPresent &&
                 (x.MeasurementType.Value == EnumTypes.MeasurementType.DUAL_EMISSION_SEQUENTIAL ||
                  x.MeasurementType.Value == EnumTypes.MeasurementType.DUAL_EMISSION_SIMULTANEOUS),
            CheckDualEmissionCentralWavelengthRangeRules);

    }

    #region Private_Methods

    private void MeasurementHeightRules()
    {
        RuleFor(x => x.MeasurementHeight.Value).NotNull();

        // The allowed height depends on the head: TOP allows 0 to 20 and BOTTOM allows -1 to 5. A
        // height of 10 passes for TOP but fails for BOTTOM. With no head present, only the
        // not-null check applies.
        When(x => x.MeasurementHead.IsPresent && x.MeasurementHead.Value == EnumTypes.MeasurementHeadType.TOP,
            () => RuleFor(x => x)
                .Must(x => x.MeasurementHeight.Value >= 0 && x.MeasurementHeight.Value <= 20)
                .WithMessage(EnumTypes.ValidationCode.RANGE_ERROR.GetCode()));

        When(x => x.MeasurementHead.IsPresent && x.MeasurementHead.Value == EnumTypes.MeasurementHeadType.BOTTOM,
            () => RuleFor(x => x)
                .Must(x => x.MeasurementHeight.Value >= -1 && x.MeasurementHeight.Value <= 5)
                .WithMessage(EnumTypes.ValidationCode.RANGE_ERROR.GetCode()));
    }

    private void CheckDualEmissionCentralWavelengthRangeRules()
    {
        // Applies the same 230 to 1000 wavelength range to the second emission filter.
        When(x => x.FilterModule.Value?.Emission2.Value != null && x.FilterModule.Value.Emission2.Value.CentralWavelength.IsPresent,
            () => RuleFor(x => x.FilterModule.Value.Emission2.Value.CentralWavelength.Value)
                .NotEmpty().WithMessage(EnumTypes.ValidationCode.INVALID.GetCode()).GreaterThanOrEqualTo(230d).LessThanOrEqualTo(1000d)
                .WithMessage(EnumTypes.ValidationCode.RANGE_ERROR.GetCode()));
    }

    #endregion Private_Methods
}
