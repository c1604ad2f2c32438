/*
 * Validates a fluorescence intensity request for monochromator mode using FluentValidation rules.
 * The constructor registers every rule once, each wrapped in a When guard that is re-evaluated
 * against the DTO on every validation call. Fields are wrapped values with IsPresent and Value,
 * and each rule runs only when its field is present; an absent field is never an error here.
 * Measurement height and time are checked for all measurement types. Then one rule group is chosen
 * by comparing MeasurementType.Value with the enum members, and each group sets 230–850 limits on
 * the filter central wavelengths or scan bounds that the type uses. Failures report the string
 * from ValidationCode.GetCode() rather than free text.
 */
using FluentValidation;

using BRITELIX.Entities.Dtos.MeasurementSequence;

using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.Entities.Dtos.Validators.Operations;

public class FluorescenceIntensityMonochromatorValidator : AbstractValidator<FluorescenceIntensityDto>
{
    /// <summary>
    /// Each When takes an action that registers rules, and those rules are bound to its predicate.
    /// The type predicates compare against distinct enum values, so at most one type group applies
    /// to a given DTO. The sequential and simultaneous variants of a dual type share one rule
    /// method.
    /// </summary>
    public FluorescenceIntensityMonochromatorValidator()
    {
        // all
        this.When(
            x => x.MeasurementHeight.IsPresent,
            this.AllMeasurementHeightRules
        );

        // all
        this.When(
            x => x.MeasurementTime.IsPresent,
            () => this.RuleFor(x => x.MeasurementTime.Value).NotNull()
                .WithMessage(ValidationCode.INVALID.GetCode())
                .GreaterThanOrEqualTo(1).LessThanOrEqualTo(5000)
                .WithMessage(ValidationCode.RANGE_ERROR.GetCode())
        );

        // single
        this.When(x => x.MeasurementType.Value == MeasurementType.SINGLE, this.SingleTypeRules);

        // excitation_scan
        this.When(
            x => x.MeasurementType.Value == MeasurementType.EXCITATION_SCAN,
            this.ExcitationScanTypeRules
        );

        // emission_scan
        this.When(
            x => x.MeasurementType.Value == MeasurementType.EMISSION_SCAN,
            this.EmissionScanTypeRules
        );

        // dual_excitation_sequential, dual_excitation_simultaneous
        this.When(
            x => x.MeasurementType.Value == MeasurementType.DUAL_EXCITATION_SEQUENTIAL
                || x.MeasurementType.Value == MeasurementType.DUAL_EXCITATION_SIMULTANEOUS,
            this.DualExcitationTypeRules
        );

        // dual_emission_sequential, dual_emission_simultaneous
        this.When(
            x => x.MeasurementType.Value == MeasurementType.DUAL_EMISSION_SEQUENTIAL
                || x.MeasurementType.Value == MeasurementType.DUAL_EMISSION_SIMULTANEOUS,
            this.DualEmissionTypeRules
        );

        // dual_all_sequential, dual_all_simultaneous
        this.When(
            x => x.MeasurementType.Value == MeasurementType.DUAL_ALL_SEQUENTIAL
                || x.MeasurementType.Value == MeasurementType.DUAL_ALL_SIMULTANEOUS,
            this.DualAllTypeRules
        );
    }

    /// <summary>
    /// all measurement types
    /// </summary>
    private void AllMeasurementHeightRules()
    {
        // This runs whenever the height is present, so a present but null height fails. The range
        // checks below are not tied to it and depend on the measurement head instead.
        this.RuleFor(x => x.MeasurementHeight.Value).NotNull();

        // For a TOP head the height must be within 0 to 20 inclusive: 20 passes and 21 fails with
        // RANGE_ERROR. RuleFor(x => x) puts the rule on the whole DTO, so the failure is not keyed
        // to the height property. If no head is present, neither range check runs.
        this.When(
            x => x.MeasurementHead.IsPresent && x.MeasurementHead.Value == MeasurementHeadType.TOP,
            () => this.RuleFor(x => x)
                .Must(
                    x => x.MeasurementHeight.Value >= 0
                        && x.MeasurementHeight.Value <= 20
                )
                .WithMessage(ValidationCode.RANGE_ERROR.GetCode())
        );

        // For a BOTTOM head the range is -1 to 5 inclusive, so -1 passes and 6 fails.
        this.When(
            x => x.MeasurementHead.IsPresent
                && x.MeasurementHead.Value == MeasurementHeadType.BOTTOM,
            () => this.RuleFor(x => x)
                .Must(
                    x => x.MeasurementHeight.Value >= -1 && x.MeasurementHeight.Value <= 5
                )
                .WithMessage(ValidationCode.RANGE_ERROR.GetCode())
        );
    }

    /// <summary>
    /// single
    /// </summary>
    private void SingleTypeRules()
    {
        // The null-conditional chain in the guard turns a missing FilterModule or Excitation into
        // null, and null == true is false, so the rule is skipped. That guard is what keeps the
        // plain member chain in RuleFor from being evaluated on null parents. Single measurements
        // check both the excitation and the emission central wavelengths against 230–850.
        this.When(
            x => x.FilterModule.Value?.Excitation.Value?.CentralWavelength.IsPresent == true,
            () => this.RuleFor(x => x.FilterModule.Value.Excitation.Value.CentralWavelength.Value)
            .NotNull()
            .GreaterThanOrEqualTo(230).LessThanOrEqualTo(850)
            .WithMessage(ValidationCode.RANGE_ERROR.GetCode())
        );

        this.When(
            x => x.FilterModule.Value?.Emission.Value?.CentralWavelength.IsPresent == true,
            () => this.RuleFor(x => x.FilterModule.Value.Emission.Value.CentralWavelength.Value)
            .NotNull()
            .GreaterThanOrEqualTo(230).LessThanOrEqualTo(850)
            .WithMessage(ValidationCode.RANGE_ERROR.GetCode())
        );
    }

    /// <summary>
    /// excitation_scan
    /// </summary>
    private void ExcitationScanTypeRules()
    {
        // The scan bounds are plain wrapped values, so presence alone decides whether each is
        // checked. The minimum accepts 230–850.
        this.When(
            x => x.MinimumExcitationSpectrum.IsPresent,
            () => this.RuleFor(x => x.MinimumExcitationSpectrum.Value)
            .NotNull()
                .WithMessage(ValidationCode.INVALID.GetCode())
            .GreaterThanOrEqualTo(230).LessThanOrEqualTo(850)
            .WithMessage(ValidationCode.RANGE_ERROR.GetCode())
        );

        // The maximum accepts 231–850, so 230 is valid as a minimum but fails as a maximum. Each
        // bound is checked on its own and no rule here compares the two.
        this.When(
            x => x.MaximumExcitationSpectrum.IsPresent,
            () => this.RuleFor(x => x.MaximumExcitationSpectrum.Value)
            .NotNull()
                .WithMessage(ValidationCode.INVALID.GetCode())
            .GreaterThanOrEqualTo(231).LessThanOrEqualTo(850)
            .WithMessage(ValidationCode.RANGE_ERROR.GetCode())
        );

        // For an excitation scan, the only filter wavelength this group checks is the emission
        // one. The same null-safe guard skips it when the filter module or emission entry is
        // absent.
        this.When(
            x => x.FilterModule.Value?.Emission.Value?.CentralWavelength.IsPresent == true,
            () => this.RuleFor(x => x.FilterModule.Value.Emission.Value.CentralWavelength.Value)
            .NotNull()
                .WithMessage(ValidationCode.INVALID.GetCode())
            .GreaterThanOrEqualTo(230).LessThanOrEqualTo(850)
            .WithMessage(ValidationCode.RANGE_ERROR.GetCode())
        );
    }

    /// <summary>
    /// emission_scan
    /// </summary>
    private void EmissionScanTypeRules()
    {
        // Emission scan bounds start higher than excitation bounds: the minimum accepts 245–850.
        this.When(
            x => x.MinimumEmissionSpectrum.IsPresent,
            () => this.RuleFor(x => x.MinimumEmissionSpectrum.Value)
            .NotNull()
                .WithMessage(ValidationCode.INVALID.GetCode())
            .GreaterThanOrEqualTo(245).LessThanOrEqualTo(850)
            .WithMessage(ValidationCode.RANGE_ERROR.GetCode())
        );

        // The maximum accepts 246–850, so 245 passes as a minimum and fails as a maximum.
        this.When(
            x => x.MaximumEmissionSpectrum.IsPresent,
            () => this.RuleFor(x => x.MaximumEmissionSpectrum.Value)
            .NotNull()
                .WithMessage(ValidationCode.INVALID.GetCode())
            .GreaterThanOrEqualTo(246).LessThanOrEqualTo(850)
            .WithMessage(ValidationCode.RANGE_ERROR.GetCode())
        );

        // For an emission scan, the only filter wavelength this group checks is the excitation
        // one, with the usual 230–850 range.
        this.When(
            x => x.FilterModule.Value?.Excitation.Value?.CentralWavelength.IsPresent == true,
            () => this.RuleFor(x => x.FilterModule.Value.Excitation.Value.CentralWavelength.Value)
            .NotNull()
                .WithMessage(ValidationCode.INVALID.GetCode())
            .GreaterThanOrEqualTo(230).LessThanOrEqualTo(850)
            .WithMessage(ValidationCode.RANGE_ERROR.GetCode())
        );
    }

    /// <summary>
    /// dual_excitation_sequential, dual_excitation_simultaneous
    /// </summary>
    private void DualExcitationTypeRules()
    {
        // The dual excitation types check the first excitation, the second excitation and the
        // emission central wavelengths, all against 230–850.
        this.When(
            x => x.FilterModule.Value?.Excitation.Value?.CentralWavelength.IsPresent == true,
            () => this.RuleFor(x => x.FilterModule.Value.Excitation.Value.CentralWavelength.Value)
            .NotNull()
                .WithMessage(ValidationCode.INVALID.GetCode())
            .GreaterThanOrEqualTo(230).LessThanOrEqualTo(850)
            .WithMessage(ValidationCode.RANGE_ERROR.GetCode())
        );

        // Excitation2 is checked only in the dual excitation and dual all groups. Every other type
        // ignores it even if it is present.
        this.When(
            x => x.FilterModule.Value?.Excitation2.Value?.CentralWavelength.IsPresent == true,
            () => this.RuleFor(x => x.FilterModule.Value.Excitation2.Value.CentralWavelength.Value)
            .NotNull()
                .WithMessage(ValidationCode.INVALID.GetCode())
            .GreaterThanOrEqualTo(230).LessThanOrEqualTo(850)
            .WithMessage(ValidationCode.RANGE_ERROR.GetCode())
        );

        // Because a missing emission entry skips this rule, a DTO that has only both excitations
        // still passes this group.
        this.When(
            x => x.FilterModule.Value?.Emission.Value?.CentralWavelength.IsPresent == true,
            () => this.RuleFor(x => x.FilterModule.Value.Emission.Value.CentralWavelength.Value)
            .NotNull()
                .WithMessage(ValidationCode.INVALID.GetCode())
            .GreaterThanOrEqualTo(230).LessThanOrEqualTo(850)
            .WithMessage(ValidationCode.RANGE_ERROR.GetCode())
        );
    }

    /// <summary>
    /// dual_emission_sequential, dual_emission_simultaneous
    /// </summary>
    private void DualEmissionTypeRules()
    {
        // The dual emission types check the first emission, the second emission and the excitation
        // central wavelengths, all against 230–850.
        this.When(
            x => x.FilterModule.Value?.Emission.Value?.CentralWavelength.IsPresent == true,
            () => this.RuleFor(x => x.FilterModule.Value.Emission.Value.CentralWavelength.Value)
            .NotNull()
                .WithMessage(ValidationCode.INVALID.GetCode())
            .GreaterThanOrEqualTo(230).LessThanOrEqualTo(850)
            .WithMessage(ValidationCode.RANGE_ERROR.GetCode())
        );

        // Emission2 is checked only here and in the dual all group. Single and scan types leave it
        // unvalidated.
        this.When(
            x => x.FilterModule.Value?.Emission2.Value?.CentralWavelength.IsPresent == true,
            () => this.RuleFor(x => x.FilterModule.Value.Emission2.Value.CentralWavelength.Value)
            .NotNull()
                .WithMessage(ValidationCode.INVALID.GetCode())
            .GreaterThanOrEqualTo(230).LessThanOrEqualTo(850)
            .WithMessage(ValidationCode.RANGE_ERROR.GetCode())
        );

        // The excitation filter is validated alongside both emission filters, using the same range
        // as the other groups.
        this.When(
            x => x.FilterModule.Value?.Excitation.Value?.CentralWavelength.IsPresent == true,
            () => this.RuleFor(x => x.FilterModule.Value.Excitation.Value.CentralWavelength.Value)
            .NotNull()
                .WithMessage(ValidationCode.INVALID.GetCode())
            .GreaterThanOrEqualTo(230).LessThanOrEqualTo(850)
            .WithMessage(ValidationCode.RANGE_ERROR.GetCode())
        );
    }

    /// <summary>
    /// dual_all_sequential, dual_all_simultaneous
    /// </summary>
    private void DualAllTypeRules()
    {
        // The dual all types check all four filter entries: emission, emission 2, excitation and
        // excitation 2. Each entry is guarded on its own, so any subset may be present.
        this.When(
            x => x.FilterModule.Value?.Emission.Value?.CentralWavelength.IsPresent == true,
            () => this.RuleFor(x => x.FilterModule.Value.Emission.Value.CentralWavelength.Value)
            .NotNull()
                .WithMessage(ValidationCode.INVALID.GetCode())
            .GreaterThanOrEqualTo(230).LessThanOrEqualTo(850)
            .WithMessage(ValidationCode.RANGE_ERROR.GetCode())
        );

        // The second emission uses the same 230–850 range and the same null-safe presence guard as
        // the first.
        this.When(
            x => x.FilterModule.Value?.Emission2.Value?.CentralWavelength.IsPresent == true,
            () => this.RuleFor(x => x.FilterModule.Value.Emission2.Value.CentralWavelength.Value)
            .NotNull()
                .WithMessage(ValidationCode.INVALID.GetCode())
            .GreaterThanOrEqualTo(230).LessThanOrEqualTo(850)
            .WithMessage(ValidationCode.RANGE_ERROR.GetCode())
        );

        // The excitation check is identical to the one in the single, emission scan and dual
        // emission groups.
        this.When(
            x => x.FilterModule.Value?.Excitation.Value?.CentralWavelength.IsPresent == true,
            () => this.RuleFor(x => x.FilterModule.Value.Excitation.Value.CentralWavelength.Value)
            .NotNull()
                .WithMessage(ValidationCode.INVALID.GetCode())
            .GreaterThanOrEqualTo(230).LessThanOrEqualTo(850)
            .WithMessage(ValidationCode.RANGE_ERROR.GetCode())
        );

        // The second excitation is the last check, and each rule runs independently of the others.
        // A DTO with emission 900 and excitation2 100 therefore reports two RANGE_ERROR failures.
        this.When(
            x => x.FilterModule.Value?.Excitation2.Value?.CentralWavelength.IsPresent == true,
            () => this.RuleFor(x => x.FilterModule.Value.Excitation2.Value.CentralWavelength.Value)
            .NotNull()
                .WithMessage(ValidationCode.INVALID.GetCode())
            .GreaterThanOrEqualTo(230).LessThanOrEqualTo(850)
            .WithMessage(ValidationCode.RANGE_ERROR.GetCode())
        );
    }
}
