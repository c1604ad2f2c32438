/*
 * Validates a luminescence measurement DTO with FluentValidation, checking only the optional
 * fields that are present. It checks the measurement time, a measurement height whose allowed
 * range depends on the measurement head, and the optical filter ids of the emission filters. The
 * second emission filter is checked only for dual-emission measurement types.
 */
using FluentValidation;
using BRITELIX.Entities.Dtos.MeasurementSequence;
using BRITELIX.Entities.Dtos.Optics;

namespace BRITELIX.Entities.Dtos.Validators.Operations;

public class LuminescenceValidator : AbstractValidator<LuminescenceDto>
{
    public LuminescenceValidator()
    {
        When(x => x.MeasurementTime.IsPresent, () =>
        {
            // NotEmpty rejects the default 0, which the lower bound of 1 also rejects; 2500 passes
            // and 5000.5 fails.
            RuleFor(x => x.MeasurementTime.Value)
                .NotEmpty()
                .GreaterThanOrEqualTo(1d)
                .LessThanOrEqualTo(5000d)
                .WithErrorCode(EnumTypes.ValidationCode.RANGE_ERROR.GetCode());
        });

        When(x => x.MeasurementHeight.IsPresent, () =>
        {
            RuleFor(x => x.MeasurementHeight.Value).NotNull();

            // The height window depends on the head: top allows 0 to 20 and bottom allows -1 to 5,
            // so -0.5 passes only for bottom; with no head or another head value, only the null
            // check applies.
            When(x => x.MeasurementHead.IsPresent && x.MeasurementHead.Value == EnumTypes.MeasurementHeadType.TOP, () =>
            {
                RuleFor(x => x)
                    .Must(x => x.MeasurementHeight.Value >= 0d
                            && x.MeasurementHeight.Value <= 20d)
                    .WithMessage(EnumTypes.ValidationCode.RANGE_ERROR.GetCode());
            });

            When(x => x.MeasurementHead.IsPresent && x.MeasurementHead.Value == EnumTypes.MeasurementHeadType.BOTTOM, () =>
            {
                RuleFor(x => x)
                    .Must(x => x.MeasurementHeight.Value >= -1d
                            && x.MeasurementHeight.Value <= 5d)
                    .WithMessage(EnumTypes.ValidationCode.RANGE_ERROR.GetCode());
            });
        });

        // The null-conditional access lets a missing filter module or emission skip the rule
        // instead of throwing.
        When(x => x.FilterModule.Value?.Emission.Value is not null && x.FilterModule.Value.Emission.Value.OpticalFilterId.IsPresent, () =>
        {
            RuleFor(x => x.FilterModule.Value.Emission.Value.OpticalFilterId.Value)
                .NotEmpty()
                .WithErrorCode(EnumTypes.ValidationCode.MANDATORY.GetCode());
        });

        When(x => x.MeasurementType.IsPresent &&
                  (x.MeasurementType.Value == EnumTypes.MeasurementType.DUAL_EMISSION_SEQUENTIAL
                   || x.MeasurementType.Value == EnumTypes.MeasurementType.DUAL_EMISSION_SIMULTANEOUS),
            () =>
            {
                // For single-emission measurement types, the second emission filter id is not
                // checked at all.
                When(x => x.FilterModule.Value?.Emission2.Value is not null && x.FilterModule.Value.Emission2.Value.OpticalFilterId.IsPresent, () =>
                {
                    RuleFor(x => x.FilterModule.Value.Emission2.Value.OpticalFilterId.Value)
                        .NotEmpty()
                        .WithErrorCode(EnumTypes.ValidationCode.MANDATORY.GetCode());
                });
            });
    }
};
