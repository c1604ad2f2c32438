namespace BRITELIX.Entities.Dtos.PyReaderResponses
{
    /// <summary>
    /// Error codes for the PyReader service
    /// These codes map to the ErrorCode enum in the Python pyReader service
    /// </summary>
    public static class PyReaderErrorCodes
    {
        /// <summary>
        /// Error when an invalid operator is provided for arithmetic operations
        /// </summary>
        public const string ERROR_INVALID_OPERATOR = "pyReader_invalidOperator";
        
        /// <summary>
        /// Error when no valid blank values remain after filtering
        /// </summary>
        public const string ERROR_BLANK_VALUES_EMPTY = "pyReader_blankValuesEmpty";
        
        /// <summary>
        /// Error when blank correction operation fails
        /// </summary>
        public const string ERROR_BLANK_CORRECTION_FAILED = "pyReader_blankCorrectionFailed";
        
        /// <summary>
        /// Error when a statistical calculation fails
        /// </summary>
        public const string ERROR_STATISTICAL_CALCULATION = "pyReader_calculationError";
        
        /// <summary>
        /// Error when lists of different lengths are processed
        /// </summary>
        public const string ERROR_LIST_LENGTH_DIFFERENT = "pyReader_listLengthDifferent";
        
        /// <summary>
        /// Error when dividing by zero
        /// </summary>
        public const string ERROR_DIVISION_BY_ZERO = "pyReader_divisionByZero";
        
        /// <summary>
        /// Error when data is invalid or null
        /// </summary>
        public const string ERROR_INVALID_DATA = "pyReader_invalidData";
        
        /// <summary>
        /// Error when there is an insufficient number of data points for analysis
        /// Used for linear regression and other algorithms requiring minimum data
        /// </summary>
        public const string ERROR_INSUFFICIENT_DATA_POINTS = "pyReader_insufficientDataPoints";
        
        /// <summary>
        /// Error when calculating curve Y value fails
        /// </summary>
        public const string ERROR_CALCULATE_CURVE_Y = "pyReader_calculateCurveY";
        
        /// <summary>
        /// Error when no standards data is available
        /// </summary>
        public const string ERROR_NO_STANDARDS_DATA = "pyReader_noStandardsData";

        /// <summary>
        /// Error when an incorrect model is specified
        /// </summary>
        public const string ERROR_INCORRECT_MODEL = "pyReader_incorrectModel";

        /// <summary>
        /// Error when generating curve points fails
        /// </summary>
        public const string ERROR_GENERATE_CURVE_POINTS = "pyReader_generateCurvePoints";

        /// <summary>
        /// Error when processing values fails
        /// </summary>
        public const string ERROR_PROCESS_VALUES = "pyReader_processValues";

        /// <summary>
        /// Error when predicting X values fails
        /// </summary>
        public const string ERROR_PREDICT_X = "pyReader_predictX";

        /// <summary>
        /// Error when generating a table fails
        /// </summary>
        public const string ERROR_GENERATE_TABLE = "pyReader_generateTable";

        /// <summary>
        /// Error when retrieving coefficients fails
        /// </summary>
        public const string ERROR_GET_COEFFICIENTS = "pyReader_getCoefficients";

        /// <summary>
        /// Error when retrieving metrics fails
        /// </summary>
        public const string ERROR_GET_METRICS = "pyReader_getMetrics";

        /// <summary>
        /// Error when converting to float fails
        /// </summary>
        public const string ERROR_CONVERTING_FLOAT = "pyReader_convertingFloat";

        /// <summary>
        /// Error when a model calculation fails
        /// </summary>
        public const string ERROR_MODEL_CALCULATION = "pyReader_modelCalculationError";

        /// <summary>
        /// Error when calculating parameters fails
        /// </summary>
        public const string ERROR_CALCULATE_PARAMS = "pyReader_calculateParams";

        /// <summary>
        /// Error when calculating the LLD fails
        /// </summary>
        public const string ERROR_CALCULATE_LLD = "pyReader_calculateLLD";

        /// <summary>
        /// Error when calculating metrics fails
        /// </summary>
        public const string ERROR_CALCULATE_METRICS = "pyReader_calculateMetrics";
    }
}
