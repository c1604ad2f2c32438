/*
 * Defines the named value sets that entities share, covering protocol steps, plate geometry,
 * measurement modes, export options, sort fields, calculation settings and run states. Most
 * members carry an EnumMember string. Serializers that read that attribute write and accept this
 * string instead of the member name, so the C# name and the text on the wire often differ. Some
 * members also carry an NpgsqlTypes PgName, which sets the label Npgsql uses when the enum is
 * mapped to a PostgreSQL enum type. Several enums reuse each other's strings with different member
 * order or numbering, so an integer cast between two of them can land on a different member.
 */
using System.Runtime.Serialization;
using NpgsqlTypes;

namespace BRITELIX.Entities.EnumTypes;

    #region Globals

    /// <summary>
    /// Members are numbered 0 to 5 in declaration order. Inserting a member shifts every later
    /// number wherever the integer is stored rather than the EnumMember string. Run_Protocol is
    /// mixed case, but it still travels as "run_protocol".
    /// </summary>
    public enum ProtocolStep
    {
        [EnumMember(Value = "general")]
        GENERAL,
        [EnumMember(Value = "plate_map")]
        PLATE_MAP,
        [EnumMember(Value = "operations")]
        OPERATIONS,
        [EnumMember(Value = "calculations")]
        CALCULATIONS,
        [EnumMember(Value = "auto_export")]
        AUTO_EXPORT,
        [EnumMember(Value = "run_protocol")]
        Run_Protocol
    }
    /// <summary>
    /// Each separator travels as a word rather than the character itself, e.g. TAB is written as
    /// "tab". The enum holds no character value.
    /// </summary>
    public enum Delimiter
    {
        [EnumMember(Value = "comma")]
        COMMA,
        [EnumMember(Value = "tab")]
        TAB,
        [EnumMember(Value = "semicolon")]
        SEMICOLON,
        [EnumMember(Value = "space")]
        SPACE,
    }

    /// <summary>
    /// NONE (0) and Undefined (2) are separate values with separate strings, "none" and
    /// "undefined". Undefined is the one mixed-case member, but its wire text is lowercase like the
    /// rest.
    /// </summary>
    public enum SampleType
    {
        [EnumMember(Value = "none")]
        NONE,
        [EnumMember(Value = "blank")]
        BLANK,
        [EnumMember(Value = "undefined")]
        Undefined,
        [EnumMember(Value = "control")]
        CONTROL,
        [EnumMember(Value = "standard")]
        STANDARD,
        [EnumMember(Value = "unknown")]
        UNKNOWN
    }

    /// <summary>
    /// Every member pins the same text through both EnumMember and PgName, so JSON and the
    /// PostgreSQL label agree. The micro member's string contains a non-ASCII character, and stored
    /// or incoming text must match it exactly.
    /// </summary>
    public enum ConcentrationUnit
    {
        [EnumMember(Value = "M")]
        [PgName("M")]
        MOLAR,

        [EnumMember(Value = "mM")]
        [PgName("mM")]
        MILLIMOLAR,

        [EnumMember(Value = "µM")]
        [PgName("µM")]
        MICROMOLAR,

        [EnumMember(Value = "nM")]
        [PgName("nM")]
        NANOMOLAR,

        [EnumMember(Value = "pM")]
        [PgName("pM")]
        PICOMOLAR,

        [EnumMember(Value = "mg/mL")]
        [PgName("mg/mL")]
        MILLIGRAMS_PER_MILLILITER
    }

    /// <summary>
    /// Several member names differ from their wire text. AVG is "mean", SD is "std" and MDN is
    /// "median". Code that matches on the string must use the EnumMember value.
    /// </summary>
    public enum Statistic
    {
        [EnumMember(Value = "mean")]
        AVG,
        [EnumMember(Value = "std")]
        SD,
        [EnumMember(Value = "cv")]
        CV,
        [EnumMember(Value = "sum")]
        SUM,
        [EnumMember(Value = "median")]
        MDN,
        [EnumMember(Value = "max")]
        MAX,
        [EnumMember(Value = "min")]
        MIN
    }

    /// <summary>
    /// These strings use hyphens, not underscores. "previous_result" does not bind to
    /// PREVIOUS_RESULT; only "previous-result" does.
    /// </summary>
    public enum CalculationDataSource
    {
        [EnumMember(Value = "user-defined-value")]
        USER_DEFINED_VALUE,
        [EnumMember(Value = "previous-result")]
        PREVIOUS_RESULT,
        [EnumMember(Value = "measurement")]
        MEASUREMENT
    }
    public enum FillType
    {
        [EnumMember(Value = "single")]
        SINGLE,
        [EnumMember(Value = "replicate")]
        REPLICATE
    }

    /// <summary>
    /// CLEAR here and CLEAR in PlateBottomTransparency both travel as "clear". The string alone
    /// does not say which enum it belongs to.
    /// </summary>
    public enum PlateColor
    {
        [EnumMember(Value = "black")]
        BLACK,
        [EnumMember(Value = "white")]
        WHITE,
        [EnumMember(Value = "light_grey")]
        LIGHT_GREY,
        [EnumMember(Value = "clear")]
        CLEAR,
        [EnumMember(Value = "other")]
        OTHER
    }

    public enum PlateBottomTransparency
    {
        [EnumMember(Value = "opaque")]
        OPAQUE,
        [EnumMember(Value = "clear")]
        CLEAR
    }

    public enum WellShapeTop
    {
        [EnumMember(Value = "round")]
        ROUND,
        [EnumMember(Value = "square")]
        SQUARE
    }

    public enum WellShapeBottom
    {
        [EnumMember(Value = "f_bottom")]
        F_BOTTOM,
        [EnumMember(Value = "v_bottom")]
        V_BOTTOM,
        [EnumMember(Value = "u_bottom")]
        U_BOTTOM,
        [EnumMember(Value = "c_bottom")]
        C_BOTTOM
    }

    /// <summary>
    /// Members 0 to 14 line up by number with OpticalFilterSupportedMeasurements and MirrorUseWith.
    /// LUM_BYPASS at 15 exists only here, so from LUM_ENHANCED on the numbers drift apart. For
    /// example, LUM_ENHANCED is 16 here but 15 in the other two, so an integer cast lands on
    /// LUM_ULTRA there.
    /// </summary>
    public enum OperationType
    {
        [EnumMember(Value = "abf")]
        ABF,
        /// <summary>
        /// Every member whose name contains an underscore carries a PgName equal to its EnumMember
        /// text. The rest get their PostgreSQL label from Npgsql's name translator.
        /// </summary>
        [EnumMember(Value = "abs_mono")]
        [PgName("abs_mono")]
        ABS_MONO,
        [EnumMember(Value = "abs")]
        Abs,
        [EnumMember(Value = "alpha")]
        ALPHA,
        [EnumMember(Value = "alpha_ht")]
        [PgName("alpha_ht")]
        ALPHA_HT,
        [EnumMember(Value = "custom")]
        CUSTOM,
        [EnumMember(Value = "delay")]
        DELAY,
        [EnumMember(Value = "dispense")]
        DISPENSE,
        [EnumMember(Value = "fi")]
        FI,
        [EnumMember(Value = "fi_mono")]
        [PgName("fi_mono")]
        FI_MONO,
        [EnumMember(Value = "fp")]
        FP,
        [EnumMember(Value = "plate_kinetic")]
        [PgName("plate_kinetic")]
        PLATE_KINETIC,
        [EnumMember(Value = "well_kinetic")]
        [PgName("well_kinetic")]
        WELL_KINETIC,
        [EnumMember(Value = "lum")]
        Lum,
        [EnumMember(Value = "lum_mono")]
        [PgName("lum_mono")]
        LUM_MONO,
        [EnumMember(Value = "lum_bypass")]
        [PgName("lum_bypass")]
        LUM_BYPASS,
        [EnumMember(Value = "lum_enhanced")]
        [PgName("lum_enhanced")]
        LUM_ENHANCED,
        [EnumMember(Value = "lum_ultra")]
        [PgName("lum_ultra")]
        LUM_ULTRA,
        [EnumMember(Value = "shake")]
        SHAKE,
        [EnumMember(Value = "stacker")]
        STACKER,
        [EnumMember(Value = "stop")]
        STOP,
        [EnumMember(Value = "temperature")]
        TEMPERATURE,
        [EnumMember(Value = "trf_lamp")]
        [PgName("trf_lamp")]
        TRF_LAMP,
        [EnumMember(Value = "trf_laser")]
        [PgName("trf_laser")]
        TRF_LASER,
        [EnumMember(Value = "undefined")]
        UNDEFINED,
        [EnumMember(Value = "upcon")]
        UPCON
    }

    /// <summary>
    /// Hyphenated strings, like CalculationDataSource. CUSTOM here shares the text "custom" with
    /// OperationType.CUSTOM.
    /// </summary>
    public enum OpticsOrigin
    {
        [EnumMember(Value = "factory-preset")]
        FACTORY_PRESET,
        [EnumMember(Value = "user-defined")]
        USER_DEFINED,
        [EnumMember(Value = "custom")]
        CUSTOM
    }
    /// <summary>
    /// These strings are camelCase rather than snake_case, e.g. "measurementSequence".
    /// </summary>
    public enum Sequence
    {
        [EnumMember(Value = "measurementSequence")]
        MEASUREMENT_SEQUENCE,

        [EnumMember(Value = "evaluationSequence")]
        EVALUATION_SEQUENCE
    }

    public enum OpticsSystem
    {
        [EnumMember(Value = "monochromator")]
        MONOCHROMATOR,
        [EnumMember(Value = "filter")]
        FILTER,
        [EnumMember(Value = "hybrid")]
        HYBRID,
    }

    public enum MeasurementHeadType
    {
        [EnumMember(Value = "top")]
        TOP,
        [EnumMember(Value = "bottom")]
        BOTTOM,

    }

    public enum FillingType
    {
        [EnumMember(Value = "full")]
        FULL,
        [EnumMember(Value = "dispense_vol")]
        [PgName("dispense_vol")]
        DISPENSEVOLUME
    }

    public enum ActionType
    {
        [EnumMember(Value = "none")]
        NONE,
        [EnumMember(Value = "adjust")]
        ADJUST,
        [EnumMember(Value = "setUpper")]
        SETUPPER,
        [EnumMember(Value = "fast_start")]
        FAST_START
    }

    /// <summary>
    /// Values are explicit, and the combined positions are sums of simpler ones.
    /// PLATE_IN_CARRIER_INSIDE 0x21 is 0x20 plus INSIDE 0x01. LEFT_LOADING_POSITION_NO_PLATE 0x16
    /// is EMPTY_CARRIER 0x10 plus LEFT_LOADING_POSITION 0x06. RIGHT_LOADING_POSITION_PLATE 0x2A is
    /// 0x20 plus 0x0A. There is no Flags attribute, so a sum not listed here, such as 0x12, is not
    /// a named member.
    /// </summary>
    public enum TablePosition
    {
        /// <summary>
        /// Each EnumMember string is the decimal form of the member's hex value, e.g. 0x0A is "10"
        /// and 0x26 is "38". The string therefore equals the integer, unlike most enums in this
        /// file.
        /// </summary>
        [EnumMember(Value = "0")]
        UNDEFINED = 0x00,
        [EnumMember(Value = "1")]
        INSIDE = 0x01,
        [EnumMember(Value = "2")]
        OUTSIDE = 0x02,
        [EnumMember(Value = "6")]
        LEFT_LOADING_POSITION = 0x06,
        [EnumMember(Value = "10")]
        RIGHT_LOADING_POSITION = 0x0A,
        [EnumMember(Value = "16")]
        EMPTY_CARRIER = 0x10,
        [EnumMember(Value = "32")]
        PLATE_IN_CARRIER = 0x20,
        [EnumMember(Value = "33")]
        PLATE_IN_CARRIER_INSIDE = 0x21,
        [EnumMember(Value = "17")]
        EMPTY_CARRIER_INSIDE = 0x11,
        [EnumMember(Value = "38")]
        LEFT_LOADING_POSITION_PLATE = 0x26,
        [EnumMember(Value = "42")]
        RIGHT_LOADING_POSITION_PLATE = 0x2A,
        [EnumMember(Value = "22")]
        LEFT_LOADING_POSITION_NO_PLATE = 0x16,
        [EnumMember(Value = "26")]
        RIGHT_LOADING_POSITION_NO_PLATE = 0x1A
    }

    /// <summary>
    /// Member names are camelCase and the strings are PascalCase field names. Some differ in more
    /// than case: measurementSequence travels as "FirstMeasurmentName", status as "Status" and
    /// export as "HasExports". Anything keyed on the text gets the EnumMember value.
    /// </summary>
    public enum ScreenResultsSortParameters
    {
        [EnumMember(Value = "StartedAt")]
        startedAt,

        [EnumMember(Value = "ProtocolName")]
        protocolName,

        [EnumMember(Value = "UserName")]
        username,

        [EnumMember(Value = "FirstMeasurmentName")]
        measurementSequence,

        [EnumMember(Value = "Comments")]
        comments,

        [EnumMember(Value = "Status")]
        status,

        [EnumMember(Value = "HasExports")]
        export
    }
    /// <summary>
    /// Any has no EnumMember, so it gets no fixed wire string. Its text depends on the fallback the
    /// serializer applies to plain member names. The other nine members serialize as the short
    /// codes shown.
    /// </summary>
    public enum Op
    {
        [EnumMember(Value = "eq")]
        Eq,
        [EnumMember(Value = "neq")]
        Neq,
        [EnumMember(Value = "contains")]
        Contains,
        [EnumMember(Value = "startsWith")]
        StartsWith,
        [EnumMember(Value = "endsWith")]
        EndsWith,
        [EnumMember(Value = "lt")]
        Lt,
        [EnumMember(Value = "lte")]
        Lte,
        [EnumMember(Value = "gt")]
        Gt,
        [EnumMember(Value = "gte")]
        Gte,
        Any
    }

    /// <summary>
    /// Only DeviceId pins a PostgreSQL label. The member username is lowercase while the others are
    /// PascalCase, and its string is also "username".
    /// </summary>
    public enum FileParameters
    {
        [EnumMember(Value = "timestamp")]
        Timestamp,

        [EnumMember(Value = "device_id")]
        [PgName("device_id")]
        DeviceId,

        [EnumMember(Value = "run_date")]
        RunDate,

        [EnumMember(Value = "protocol_name")]
        ProtocolName,

        [EnumMember(Value = "username")]
        username,
    }
    /// <summary>
    /// Text is the one member whose name differs from its string. It travels and is stored as
    /// "txt", through both EnumMember and PgName.
    /// </summary>
    public enum ExportFormat
    {
        [EnumMember(Value = "csv")]
        CSV,
        [EnumMember(Value = "txt")]
        [PgName("txt")]
        Text,
        [EnumMember(Value = "pdf")]
        PDF,
        [EnumMember(Value = "json")]
        JSON,
        [EnumMember(Value = "xml")]
        XML,
        [EnumMember(Value = "kal")]
        KAL
    }

    public enum ExportLayoutType
    {
        [EnumMember(Value = "standard")]
        STANDARD,
        [EnumMember(Value = "dataOnly")]
        [PgName("dataOnly")]
        DATAONLY
    }
    /// <summary>
    /// LISTCOLLAPSE drops the underscore in its name, but both its wire text and PostgreSQL label
    /// keep it as "list_collapse".
    /// </summary>
    public enum ExportType
    {
        [EnumMember(Value = "plate")]
        PLATE,
        [EnumMember(Value = "list")]
        LIST,
        [EnumMember(Value = "list_collapse")]
        [PgName("list_collapse")]
        LISTCOLLAPSE
    }

    /// <summary>
    /// Two strings contain a dotted path. measurementSequence travels as "Operations.Name" and
    /// plateType as "PlateType.Name", not as their member names.
    /// </summary>
    public enum ProtocolSortParameters
    {
        [EnumMember(Value = "Name")]
        name,

        [EnumMember(Value = "CreatedAt")]
        createdAt,

        [EnumMember(Value = "CreatedBy")]
        createdBy,

        [EnumMember(Value = "Operations.Name")]
        measurementSequence,

        [EnumMember(Value = "PlateType.Name")]
        plateType
    }

    /// <summary>
    /// The RELATIVE part of the member names does not appear on the wire. WEIGHTED_RELATIVE is
    /// "weighted" and WEIGHTED_RELATIVE_ZERO_FORCED is "weighted_zero_forced".
    /// </summary>
    public enum Weighting
    {
        [EnumMember(Value = "unweighted")]
        UNWEIGHTED,

        [EnumMember(Value = "weighted")]
        WEIGHTED_RELATIVE,

        [EnumMember(Value = "unweighted_zero_forced")]
        UNWEIGHTED_ZERO_FORCED,

        [EnumMember(Value = "weighted_zero_forced")]
        WEIGHTED_RELATIVE_ZERO_FORCED
    }

    /// <summary>
    /// Same member names, in the same order and numbered the same, as PyReaderEndPoint. An integer
    /// cast maps each fit method to its counterpart, but the strings differ: FOUR_PARAM_LOGISTIC is
    /// "4pl" here and "fourpl_calculation" there.
    /// </summary>
    public enum FitMethod
    {
        [EnumMember(Value = "linear_regression")]
        LINEAR_REGRESSION,

        [EnumMember(Value = "cubic_spline")]
        CUBIC_SPLINE,

        [EnumMember(Value = "4pl")]
        FOUR_PARAM_LOGISTIC,

        [EnumMember(Value = "5pl")]
        FIVE_PARAM_LOGISTIC
    }

    /// <summary>
    /// The strings here differ from FitMethod for the logistic members only. The two linear and
    /// spline strings are identical in both enums.
    /// </summary>
    public enum PyReaderEndPoint
    {
        [EnumMember(Value = "linear_regression")]
        LINEAR_REGRESSION,

        [EnumMember(Value = "cubic_spline")]
        CUBIC_SPLINE,

        [EnumMember(Value = "fourpl_calculation")]
        FOUR_PARAM_LOGISTIC,

        [EnumMember(Value = "fivepl_calculation")]
        FIVE_PARAM_LOGISTIC
    }

    /// <summary>
    /// Numbered 0 to 3, while Operator uses 1 to 4 for the same four operations. An integer cast
    /// between them is off by one, e.g. ADD (0) has no Operator member and DIVIDE (3) becomes
    /// MULTIPLY. The strings also differ ("add" versus "plus").
    /// </summary>
    public enum CurveOperator
    {
        [EnumMember(Value = "add")]
        ADD,

        [EnumMember(Value = "subtract")]
        SUBTRACT,

        [EnumMember(Value = "multiply")]
        MULTIPLY,

        [EnumMember(Value = "divide")]
        DIVIDE

    }

    /// <summary>
    /// No EnumMember strings, so these travel by member name or number depending on the serializer.
    /// </summary>
    public enum Scaling
    {
        LINEAR,
        LOGARITHMIC
    }

    public enum PolarizationType
    {
        [EnumMember(Value = "none")]
        NONE,

        [EnumMember(Value = "p")]
        P,

        [EnumMember(Value = "s")]
        S
    }

    /// <summary>
    /// The COLUMNS_* members serialize with the prefix "clumns-", not "columns-". Incoming text
    /// must use that exact prefix to bind to them.
    /// </summary>
    public enum FillDirection
    {
        [EnumMember(Value = "rows-lrtb")]
        ROWS_LRTB,
        [EnumMember(Value = "rows-rltb")]
        ROWS_RLTB,
        [EnumMember(Value = "rows-lrbt")]
        ROWS_LRBT,
        [EnumMember(Value = "rows-rlbt")]
        ROWS_RLBT,
        [EnumMember(Value = "clumns-tblr")]
        COLUMNS_TBLR,
        [EnumMember(Value = "clumns-tbrl")]
        COLUMNS_TBRL,
        [EnumMember(Value = "clumns-btlr")]
        COLUMNS_BTLR,
        [EnumMember(Value = "clumns-btrl")]
        COLUMNS_BTRL
    }
    /// <summary>
    /// BIDIRECTIONAL_BY_COLS is the one member whose name abbreviates its string
    /// "bidirectional_by_columns".
    /// </summary>
    public enum MeasurementOrder
    {
        [EnumMember(Value = "bidirectional_by_rows")]
        BIDIRECTIONAL_BY_ROWS,

        [EnumMember(Value = "left_to_right")]
        LEFT_TO_RIGHT,

        [EnumMember(Value = "right_to_left")]
        RIGHT_TO_LEFT,

        [EnumMember(Value = "top_to_bottom")]
        TOP_TO_BOTTOM,

        [EnumMember(Value = "bottom_to_top")]
        BOTTOM_TO_TOP,

        [EnumMember(Value = "bidirectional_by_columns")]
        BIDIRECTIONAL_BY_COLS
    }

    /// <summary>
    /// There are no EnumMember strings. The values are 0 to 4, so default(WorkFlowMode) is Save.
    /// </summary>
    public enum WorkFlowMode
    {
        Save,
        Patch,
        Delete,
        RunProtocol,
        ProtocolList
    }

    /// <summary>
    /// Numbering starts at 1, so default(ValidationCode), which is 0, matches no named code. An
    /// unset field of this type is distinguishable from every real code.
    /// </summary>
    public enum ValidationCode
    {
        ILLEGAL = 1,
        INVALID = 2,
        MANDATORY = 3,
        MAX_LENGTH = 4,
        RANGE_ERROR = 5
    }

    public enum TemperatureControlMethod
    {
        [EnumMember(Value = "off")]
        OFF,
        [EnumMember(Value = "heating")]
        HEATING,
        [EnumMember(Value = "ambient")]
        AMBIENT,
    }

    public enum CacheSettings
    {
        [EnumMember(Value = "soft_plate_movement")]
        SOFT_PLATE_MOVEMENT,
        [EnumMember(Value = "plate_load_timer")]
        PLATE_LOAD_TIMER,
        [EnumMember(Value = "temperature_setting")]
        TEMPERATURE_SETTING
    }

    /// <summary>
    /// These are bounds and a default stored as enum values: MINIMUM 10, DEFAULT 37, MAXIMUM 65.
    /// Only those three integers are defined members. For example, (TargetTemperatureValues)40 lies
    /// inside the range, but Enum.IsDefined reports false for it. Compare against the cast integers
    /// instead.
    /// </summary>
    public enum TargetTemperatureValues
    {
        MINIMUM = 10,
        MAXIMUM = 65,
        DEFAULT = 37
    }

    /// <summary>
    /// Same members and numbering as MirrorUseWith, with no LUM_BYPASS, so it matches OperationType
    /// only up to LUM_MONO.
    /// </summary>
    public enum OpticalFilterSupportedMeasurements
    {
        [EnumMember(Value = "abf")]
        ABF,
        [EnumMember(Value = "abs_mono")]
        [PgName("abs_mono")]
        ABS_MONO,
        [EnumMember(Value = "abs")]
        Abs,
        [EnumMember(Value = "alpha")]
        ALPHA,
        [EnumMember(Value = "alpha_ht")]
        [PgName("alpha_ht")]
        ALPHA_HT,
        [EnumMember(Value = "custom")]
        CUSTOM,
        [EnumMember(Value = "delay")]
        DELAY,
        [EnumMember(Value = "dispense")]
        DISPENSE,
        [EnumMember(Value = "fi")]
        FI,
        [EnumMember(Value = "fi_mono")]
        [PgName("fi_mono")]
        FI_MONO,
        [EnumMember(Value = "fp")]
        FP,
        [EnumMember(Value = "plate_kinetic")]
        [PgName("plate_kinetic")]
        PLATE_KINETIC,
        [EnumMember(Value = "well_kinetic")]
        [PgName("well_kinetic")]
        WELL_KINETIC,
        [EnumMember(Value = "lum")]
        Lum,
        [EnumMember(Value = "lum_mono")]
        [PgName("lum_mono")]
        LUM_MONO,
        [EnumMember(Value = "lum_enhanced")]
        [PgName("lum_enhanced")]
        LUM_ENHANCED,
        [EnumMember(Value = "lum_ultra")]
        [PgName("lum_ultra")]
        LUM_ULTRA,
        [EnumMember(Value = "shake")]
        SHAKE,
        [EnumMember(Value = "stacker")]
        STACKER,
        [EnumMember(Value = "stop")]
        STOP,
        [EnumMember(Value = "temperature")]
        TEMPERATURE,
        [EnumMember(Value = "trf_lamp")]
        [PgName("trf_lamp")]
        TRF_LAMP,
        [EnumMember(Value = "trf_laser")]
        [PgName("trf_laser")]
        TRF_LASER,
        [EnumMember(Value = "undefined")]
        UNDEFINED,
        [EnumMember(Value = "upcon")]
        UPCON
    }

    public enum FlashEnergy
    {
        [EnumMember(Value = "low")]
        Low,
        [EnumMember(Value = "high")]
        High
    }

    /// <summary>
    /// Explicit 1 and 2, while MeasurementHeadType uses 0 and 1 with the same strings "top" and
    /// "bottom". Converting by string matches them up; converting by integer does not.
    /// default(HeadPosition) is 0, which is no member.
    /// </summary>
    public enum HeadPosition
    {
        [EnumMember(Value = "top")]
        TOP = 0x01,
        [EnumMember(Value = "bottom")]
        BOTTOM = 0x02
    }

    /// <summary>
    /// Explicit values 0 to 4 in declaration order, so default(CalculationType) is Basic.
    /// </summary>
    public enum CalculationType
    {
        [EnumMember(Value = "basic")]
        Basic = 0x00,
        [EnumMember(Value = "blank")]
        Blank = 0x01,
        [EnumMember(Value = "statistic")]
        Statistic = 0x02,   // statistical evaluation (mean, std dev etc.)
        [EnumMember(Value = "kinetic_statistics")]
        Kinetic_Statistics = 0x03,
        [EnumMember(Value = "standard_curve")]
        Standard_Curve = 0x04 // standard curve
    }

    /// <summary>
    /// Same order and numbers 0 to 3 as ActionType, but the strings differ: SetUpper is "setupper"
    /// here and "setUpper" there, FastStart is "faststart" versus "fast_start". A string from one
    /// enum does not bind to the other.
    /// </summary>
    public enum TemperatureAction
    {
        [EnumMember(Value = "none")]
        None = 0x00,
        [EnumMember(Value = "adjust")]
        Adjust = 0x01,
        [EnumMember(Value = "setupper")]
        SetUpper = 0x02,
        [EnumMember(Value = "faststart")]
        FastStart = 0x03
    }

    /// <summary>
    /// The strings are "300", "600" and "1200", but the underlying integers are 0, 1 and 2. Casting
    /// FAST to int gives 2, not 1200. The number has to be read from the EnumMember text.
    /// </summary>
    public enum ShakeSpeed
    {
        [EnumMember(Value = "300")]
        SLOW,
        [EnumMember(Value = "600")]
        MEDIUM,
        [EnumMember(Value = "1200")]
        FAST
    }

    /// <summary>
    /// Orbital is mixed case but travels as "orbital". DOUBLEORBITAL drops the underscore in its
    /// name, while its wire text and PostgreSQL label are both "double_orbital".
    /// </summary>
    public enum ShakeDirection
    {
        [EnumMember(Value = "linear")]
        LINEAR,
        [EnumMember(Value = "orbital")]
        Orbital,
        [EnumMember(Value = "double_orbital")]
        [PgName("double_orbital")]
        DOUBLEORBITAL,
    }

    /// <summary>
    /// EXCITATION_SCAN here and in MeasurementType share the text "excitation_scan" but belong to
    /// different enums with different numbers: 3 here, 1 there.
    /// </summary>
    public enum BandMode
    {
        [EnumMember(Value = "band")]
        BAND,

        [EnumMember(Value = "whole_spectrum")]
        WHOLE_SPECTRUM,

        [EnumMember(Value = "user_defined")]
        USER_DEFINED,

        [EnumMember(Value = "excitation_scan")]
        EXCITATION_SCAN
    }

    public enum MeasurementModeType
    {
        [EnumMember(Value = "standard")]
        STANDARD,

        [EnumMember(Value = "well_scan")]
        WELL_SCAN,

        [EnumMember(Value = "on_the_fly")]
        ON_THE_FLY
    }

    public enum MeasurementType
    {
        [EnumMember(Value = "single")]
        SINGLE,

        [EnumMember(Value = "excitation_scan")]
        EXCITATION_SCAN,

        [EnumMember(Value = "emission_scan")]
        EMISSION_SCAN,

        [EnumMember(Value = "dual_excitation_sequential")]
        DUAL_EXCITATION_SEQUENTIAL,

        [EnumMember(Value = "dual_emission_sequential")]
        DUAL_EMISSION_SEQUENTIAL,

        [EnumMember(Value = "dual_all_sequential")]
        DUAL_ALL_SEQUENTIAL,

        [EnumMember(Value = "dual_excitation_simultaneous")]
        DUAL_EXCITATION_SIMULTANEOUS,

        [EnumMember(Value = "dual_emission_simultaneous")]
        DUAL_EMISSION_SIMULTANEOUS,

        [EnumMember(Value = "dual_all_simultaneous")]
        DUAL_ALL_SIMULTANEOUS
    }

    /// <summary>
    /// Carries the same strings, PgName labels and member order as
    /// OpticalFilterSupportedMeasurements, so integer casts between those two line up.
    /// </summary>
    public enum MirrorUseWith
    {
        [EnumMember(Value = "abf")]
        ABF,

        [EnumMember(Value = "abs_mono")]
        [PgName("abs_mono")]
        ABS_MONO,

        [EnumMember(Value = "abs")]
        Abs,

        [EnumMember(Value = "alpha")]
        ALPHA,

        [EnumMember(Value = "alpha_ht")]
        [PgName("alpha_ht")]
        ALPHA_HT,

        [EnumMember(Value = "custom")]
        CUSTOM,

        [EnumMember(Value = "delay")]
        DELAY,

        [EnumMember(Value = "dispense")]
        DISPENSE,

        [EnumMember(Value = "fi")]
        FI,

        [EnumMember(Value = "fi_mono")]
        [PgName("fi_mono")]
        FI_MONO,

        [EnumMember(Value = "fp")]
        FP,

        [EnumMember(Value = "plate_kinetic")]
        [PgName("plate_kinetic")]
        PLATE_KINETIC,

        [EnumMember(Value = "well_kinetic")]
        [PgName("well_kinetic")]
        WELL_KINETIC,

        [EnumMember(Value = "lum")]
        Lum,

        [EnumMember(Value = "lum_mono")]
        [PgName("lum_mono")]
        LUM_MONO,

        [EnumMember(Value = "lum_enhanced")]
        [PgName("lum_enhanced")]
        LUM_ENHANCED,
        
        [EnumMember(Value = "lum_ultra")]
        [PgName("lum_ultra")]
        LUM_ULTRA,

        [EnumMember(Value = "shake")]
        SHAKE,

        [EnumMember(Value = "stacker")]
        STACKER,

        [EnumMember(Value = "stop")]
        STOP,
        [EnumMember(Value = "temperature")]
        TEMPERATURE,

        [EnumMember(Value = "trf_lamp")]
        [PgName("trf_lamp")]
        TRF_LAMP,

        [EnumMember(Value = "trf_laser")]
        [PgName("trf_laser")]
        TRF_LASER,

        [EnumMember(Value = "undefined")]
        UNDEFINED,

        [EnumMember(Value = "upcon")]
        UPCON
    }

    /// <summary>
    /// Travels as "pump1" and "pump2"; the numbers underneath are 0 and 1.
    /// </summary>
    public enum PumpSelectionType
    {
        [EnumMember(Value = "pump1")]
        PUMP1,

        [EnumMember(Value = "pump2")]
        PUMP2
    }
    /// <summary>
    /// Explicit 1 to 4, so default(Operator) is 0 and matches none of the four operators.
    /// </summary>
    public enum Operator
    {
        [EnumMember(Value = "plus")]
        PLUS = 0x01,
        [EnumMember(Value = "minus")]
        MINUS = 0x02,
        [EnumMember(Value = "multiply")]
        MULTIPLY = 0x03,
        [EnumMember(Value = "divide")]
        DIVIDE = 0x04
    }
    /// <summary>
    /// Integer, EnumMember string and PgName all carry the same number, e.g. CANCELLED is 3, "3"
    /// and label "3". The value reads the same in code, JSON and the database. default(ScreenState)
    /// is 0, which is not a member.
    /// </summary>
    public enum ScreenState
    {
        [EnumMember(Value = "1")]
        [PgName("1")]
        FINISHED = 1,

        [EnumMember(Value = "2")]
        [PgName("2")]
        NOT_FINISHED = 2,

        [EnumMember(Value = "3")]
        [PgName("3")]
        CANCELLED = 3,

        [EnumMember(Value = "4")]
        [PgName("4")]
        CANCELLED_PLATE_STACK = 4,

        [EnumMember(Value = "5")]
        [PgName("5")]
        UNKNOWN = 5,

        [EnumMember(Value = "6")]
        [PgName("6")]
        OPTIMIZATION = 6
    }
    #endregion
    /// <summary>
    /// Declared after the endregion, which only affects editor folding and does not change how the
    /// enum behaves.
    /// </summary>
    public enum OpticalChannel
    {
        [EnumMember(Value = "channel1")]
        CHANNEL_1,
        [EnumMember(Value = "channel2")]
        CHANNEL_2
    }
