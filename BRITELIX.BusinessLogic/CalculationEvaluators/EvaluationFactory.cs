/*
 * Chooses and prepares the evaluator for a calculation according to its type. For each supported
 * type it casts the calculation attributes to the matching DTO. It splits the X operation value on
 * "||" into id strings, and for Basic also the Y value. It then builds the evaluator, has it
 * resolve operation ids and names and load the well measurements, and stores the screen and
 * measurements in its CalculationData before returning it. A null calculation or an unhandled type
 * ends in an InvalidOperationException.
 */
using AutoMapper;
using Microsoft.Extensions.Configuration;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.BusinessLogic.CalculationEvaluators
{
    public static class EvaluationFactory
    {
        /// <summary>
        /// Separator between operation ids in an OperationX or OperationY value: "12||15" splits
        /// into "12" and "15", and a value without it gives a one-element list.
        /// </summary>
        private const string _separator = "||";
        private const string _errorMessage = "No evaluator found for calculation type.";

        /// <summary>
        /// Measurements are loaded here, before the evaluator is returned, and kept on it as
        /// CalculationData.
        /// </summary>
        public static AbstractEvaluator EvaluatorInstance(
            IConfiguration configuration,
            IMapper mapper,
            CalculationDto calculation,
            ScreenDto screen,
            HttpClient httpClient)
        {
            // These lists are handed to every GetOperationIdsAndNames call; operationIdsStrY keeps
            // its empty starting value in every case except Basic.
            List<int> operationIdsX = new List<int>();
            List<string> operationNamesX = new List<string>();
            List<string> operationIdsStrX = new List<string>();
            List<string> operationIdsStrY = new List<string>();
            List<WellMeasurementDto> measurements = new List<WellMeasurementDto>();

            // Distinct sample-group prefixes from the screen's plate map; the null-conditional
            // chain gives null when the screen, protocol or group set is missing. Only the
            // standard curve and statistics evaluators receive it.
            List<string> prefixesScreen = screen?.Protocol?.PlateMap.Value?.DefinedSampleGroups.Value?.Select(x => x.Prefix.Value).Distinct().ToList();

            // A null calculation makes this value null, which falls to default and then to the
            // exception below.
            switch (calculation?.Type.Value)
            {
                case CalculationType.Basic:

                    // This is an as cast: when the attributes are not a BasicArithmeticDto, the
                    // evaluator gets null and both id lists become null.
                    BasicArithmeticDto? basicArithmeticDto = calculation.Attributes.Value as BasicArithmeticDto;
                    operationIdsStrX = basicArithmeticDto?.OperationX.Value?.Split(_separator).ToList();
                    operationIdsStrY = basicArithmeticDto?.OperationY.Value?.Split(_separator).ToList();

                    var basicArithmeticEvaluator = new BasicArithmeticEvaluator(configuration, mapper, basicArithmeticDto, screen, httpClient);
                    basicArithmeticEvaluator.GetOperationIdsAndNames(operationIdsStrX, screen, operationIdsX, operationNamesX);
                    // Y ids are resolved into the same X lists as the X ids.
                    basicArithmeticEvaluator.GetOperationIdsAndNames(operationIdsStrY, screen, operationIdsX, operationNamesX);

                    // A null result from GetWellMeasurements is replaced by an empty list, as in
                    // every case.
                    measurements = basicArithmeticEvaluator.GetWellMeasurements(screen, operationIdsStrX, operationIdsStrY) ??
                        new List<WellMeasurementDto>();

                    basicArithmeticEvaluator.CalculationData = new CalculationDataDto()
                    {
                        ScreenDto = screen,
                        MeasurementsDto = measurements,
                    };
                    return basicArithmeticEvaluator;

                case CalculationType.Blank:

                    // When the attributes are not a BlankCorrectionDto, null reaches the
                    // evaluator, whose GetData then assembles no payload.
                    BlankCorrectionDto? blankArithmeticDto = calculation.Attributes.Value as BlankCorrectionDto;
                    operationIdsStrX = blankArithmeticDto?.OperationX.Value?.Split(_separator).ToList();

                    var blankArithmeticEvaluator = new BlankArithmeticEvaluator(configuration, mapper, blankArithmeticDto, httpClient);
                    blankArithmeticEvaluator.GetOperationIdsAndNames(operationIdsStrX, screen, operationIdsX, operationNamesX);
                    // Blank correction has no Y operation, so null is passed in place of Y ids.
                    measurements = blankArithmeticEvaluator.GetWellMeasurements(screen, operationIdsStrX, null) ??
                        new List<WellMeasurementDto>();


                    blankArithmeticEvaluator.CalculationData = new CalculationDataDto()
                    {
                        ScreenDto = screen,
                        MeasurementsDto = measurements,
                    };

                    
                    return blankArithmeticEvaluator;
                case CalculationType.Standard_Curve:
                    StandardCurveDto? standardCurveDto = calculation.Attributes.Value as StandardCurveDto;
                    operationIdsStrX = standardCurveDto?.OperationX.Value?.Split(_separator).ToList();
                    StandardCurveEvaluator standardCurveEvaluator = new StandardCurveEvaluator(configuration, mapper, standardCurveDto, prefixesScreen, httpClient);

                    standardCurveEvaluator.GetOperationIdsAndNames(operationIdsStrX, screen, operationIdsX, operationNamesX);
                    // Here operationIdsStrY is still the empty list declared above, not null as in
                    // the Blank case.
                    measurements = standardCurveEvaluator.GetWellMeasurements(screen, operationIdsStrX, operationIdsStrY) ??
                        new List<WellMeasurementDto>();

                    standardCurveEvaluator.CalculationData = new CalculationDataDto()
                    {
                        ScreenDto = screen,
                        MeasurementsDto = measurements,
                    };
                    return standardCurveEvaluator;
 
                case CalculationType.Statistic:
                case CalculationType.Kinetic_Statistics:
                    // Both statistic types share this path, and the attributes reach the evaluator
                    // uncast.
                    CalculationAttributes calculationAttributes = calculation.Attributes.Value;
                    StatisticsEvaluator statisticsEvaluator = new StatisticsEvaluator(configuration, mapper, calculationAttributes, prefixesScreen, httpClient);

                    StatisticsDto? statisticsCalculationAttributes = calculationAttributes as StatisticsDto;

                    // OperationX is read from whichever of the two DTO types the attributes are;
                    // if they are neither, the id string and its list are null.
                    string? operationIdX = statisticsCalculationAttributes != null 
                        ? statisticsCalculationAttributes.OperationX.Value 
                        : (calculationAttributes as KineticStatisticsDto)?.OperationX.Value;

                    operationIdsStrX = operationIdX?.Split(_separator).ToList();

                    statisticsEvaluator.GetOperationIdsAndNames(operationIdsStrX, screen, operationIdsX, operationNamesX);
                    measurements = statisticsEvaluator.GetWellMeasurements(screen, operationIdsStrX, operationIdsStrY) ?? new List<WellMeasurementDto>();
                    statisticsEvaluator.CalculationData = new CalculationDataDto()
                    {
                        ScreenDto = screen,
                        MeasurementsDto = measurements,
                    };

                    return statisticsEvaluator;


                default:
                    break;

            }

            // Reached for an unknown type or a null calculation, so no evaluator is returned.
            throw new InvalidOperationException(_errorMessage);
        }
    }
}
