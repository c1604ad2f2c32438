using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.Dtos.Validators.Calculations;
using BRITELIX.Entities.Dtos.Validators.Protocols;
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.Entities.Tests;

public class ValidatorTests
{
    [Fact]
    public void New_protocol_needs_name_plate_format_and_plate_type_while_a_patch_checks_only_what_it_sends()
    {
        var invalid = new ProtocolValidator(WorkFlowMode.Save, ProtocolStep.GENERAL)
            .Validate(new ProtocolDto { Name = "ab", PlateFormat = 95 });
        Assert.Equal(["Protocol name is required.", "PLATE_FORMAT", "PLATTE_TYPE"], invalid.Errors.Select(e => e.ErrorMessage));
        Assert.Equal("required", invalid.Errors[0].ErrorCode);

        Assert.True(new ProtocolValidator(WorkFlowMode.Save, ProtocolStep.GENERAL)
            .Validate(new ProtocolDto { Name = "Assay", PlateFormat = 384, PlateType = new PlateTypeDto() }).IsValid);
        Assert.True(new ProtocolValidator(WorkFlowMode.Patch, ProtocolStep.GENERAL)
            .Validate(new ProtocolDto { Description = "only the description" }).IsValid);
        Assert.False(new ProtocolValidator(WorkFlowMode.Patch, ProtocolStep.GENERAL)
            .Validate(new ProtocolDto { Name = "" }).IsValid);
    }

    [Fact]
    public void Calculations_without_a_source_operation_report_which_operator_is_missing()
    {
        var statistics = new StatisticsCalculationValidator().Validate(new StatisticsDto { OperationX = "" });
        var standardCurve = new StandardCurveCalculationValidator().Validate(new StandardCurveDto { OperationX = "" });

        Assert.Equal("Operator X is required.", Assert.Single(statistics.Errors).ErrorMessage);
        Assert.Equal("Operator for Channel X is required.", Assert.Single(standardCurve.Errors).ErrorMessage);
        Assert.True(new StatisticsCalculationValidator().Validate(new StatisticsDto { OperationX = "Shake 1" }).IsValid);
    }

    [Fact]
    public void A_value_of_the_user_that_is_no_number_is_refused_and_zero_is_a_scale_bound()
    {
        Assert.False(new BasicCalculationValidator().Validate(new BasicArithmeticDto { OperationX = "user-defined-value", ValueX = "abc" }).IsValid);
        Assert.True(new StandardCurveCalculationValidator().Validate(new StandardCurveDto { OperationX = "Abs 1", AutoScaleX = true, MinScaleX = 0 }).IsValid);
    }
}
