/*
 * Validates an absorbance filter request field by field, checking each optional value only when it
 * was supplied, so omitted fields never raise errors.
 */
using FluentValidation;

using BRITELIX.Entities.Dtos.MeasurementSequence;
using BRITELIX.Entities.Dtos.Resources;
using BRITELIX.Entities.Extensions;

using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.Entities.Dtos.Validators.Operations
{
    public class AbsorbanceFilterDtoValidator : AbstractValidator<AbsorbanceFilterDto>
    {
        public AbsorbanceFilterDtoValidator()
        {
            When(x => x.MeasurementTime.IsPresent, () => {
                RuleFor(x => x.MeasurementTime.Value).GreaterThanOrEqualTo(1).LessThanOrEqualTo(5000).WithErrorCode(ValidationCode.RANGE_ERROR.GetCode());

            });

            // The null-conditional chain yields false instead of throwing when the filter module
            // or its excitation is null, so the assertions below only run once both exist.
            When(x => x.FilterModule.Value?.Excitation.Value?.OpticalFilterId.IsPresent ?? false, () => {

                RuleFor(x => x.FilterModule.Value!.Excitation!.Value!.OpticalFilterId!.Value).NotEmpty().WithErrorCode(ValidationCode.MANDATORY.GetCode());

                }
            );

            When(x => x.MeasurementHeight.IsPresent, () => {
                RuleFor(x => x.MeasurementHeight.Value).NotEmpty().GreaterThan(0).LessThan(20).WithErrorCode(ValidationCode.RANGE_ERROR.GetCode());

            });

        }
    }
}
