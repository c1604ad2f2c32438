/*
 * Links a calculation's Type to the concrete attribute class it uses. GetCalculationAttributes
 * casts an Attributes value that is already filled according to Type, and calculationClassTypes
 * holds the same five type-to-class pairs as a lookup table.
 */
using System.Text.Json.Serialization;

namespace BRITELIX.Entities.Dtos.Calculations;

public static class CalculationClassType
{
    public static CalculationAttributes GetCalculationAttributes(CalculationDto calcDto)
    {
        // This is the fallback: a null Attributes value, or a type the switch does not list,
        // returns this empty base instance.
        CalculationAttributes calculations = new CalculationAttributes();

        if (calcDto.Attributes.Value != null)
        {
            // Each cast returns the same object after checking its runtime class. A mismatch with
            // Type, such as a StatisticsDto under Basic, throws InvalidCastException.
            switch (calcDto.Type.Value)
            {
                case EnumTypes.CalculationType.Basic:
                    calculations = (BasicArithmeticDto)calcDto.Attributes.Value;
                    break;
                case EnumTypes.CalculationType.Blank:
                    calculations = (BlankCorrectionDto)calcDto.Attributes.Value;
                    break;
                case EnumTypes.CalculationType.Statistic:
                    calculations = (StatisticsDto)calcDto.Attributes.Value;
                    break;
                case EnumTypes.CalculationType.Kinetic_Statistics:
                    calculations = (KineticStatisticsDto)calcDto.Attributes.Value;
                    break;
                case EnumTypes.CalculationType.Standard_Curve:
                    calculations = (StandardCurveDto)calcDto.Attributes.Value;
                    break;
            }
        }


        return calculations;
    }

    /// <summary>
    /// Keep this table in step with the switch above when a calculation type is added.
    /// </summary>
    public static Dictionary<EnumTypes.CalculationType, Type> calculationClassTypes = new Dictionary<EnumTypes.CalculationType, Type>
    {
        { EnumTypes.CalculationType.Basic, typeof(BasicArithmeticDto) },
        { EnumTypes.CalculationType.Blank, typeof(BlankCorrectionDto) },
        { EnumTypes.CalculationType.Statistic, typeof(StatisticsDto) },
        { EnumTypes.CalculationType.Kinetic_Statistics, typeof(KineticStatisticsDto) },
        { EnumTypes.CalculationType.Standard_Curve, typeof(StandardCurveDto) }
    };
}
