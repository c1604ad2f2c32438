namespace BRITELIX.Entities.Dtos.Validators.Operations;

/// <summary>
/// Constants for operation validation, based on firmware PM5 processor logic
/// </summary>
public static class OperationConstants
{
    // Distance-based constants (in micrometers)
    public const double WELL_SCAN_MIN_POINT_DISTANCE = 0.1;  // From pm5Processor.ts line 286
    /// <summary>
    /// Together with the minimum above, this bounds the spacing between neighbouring scan points
    /// inside one well.
    /// </summary>
    public const double WELL_SCAN_MAX_POINT_DISTANCE = 88.0;
    
    // Matrix constraints
    public const int WELL_SCAN_MIN_NUM_ROWS = 1;  // From pm5Processor.ts line 299
    /// <summary>
    /// With at most 10 rows and 10 columns, a well scan has at most 10 × 10 = 100 points.
    /// </summary>
    public const int WELL_SCAN_MAX_NUM_ROWS = 10; // Based on 17x17mm wellmat area limitation
    public const int WELL_SCAN_MIN_NUM_COLS = 1;  // From pm5Processor.ts line 300
    public const int WELL_SCAN_MAX_NUM_COLS = 10; // Based on 17x17mm wellmat area limitation
    
    // G-Factor constants
    public const double MIN_G_FACTOR = 0.01; 
    public const double MAX_G_FACTOR = 10.0; 
    
    // Monochromator wavelength limits (nm)
    public const int MIN_MONOCHROMATOR_START_WAVELENGTH = 230; // From pm5Processor.ts line 897
    public const int MAX_MONOCHROMATOR_START_WAVELENGTH = 835; // From pm5Processor.ts line 898
    /// <summary>
    /// The end minimum is one above the start minimum (230 + 1 = 231), so even the lowest start
    /// leaves a valid end above it.
    /// </summary>
    public const int MIN_MONOCHROMATOR_END_WAVELENGTH = 231;   // From pm5Processor.ts line 899
    /// <summary>
    /// Start stops at 835, which leaves 850 − 835 = 15 nm below this cap, equal to
    /// MIN_FLUORESCENCE_WAVELENGTH_SHIFT.
    /// </summary>
    public const int MAX_MONOCHROMATOR_WAVELENGTH = 850; // From pm5Processor.ts line 900//same for both range
    
    // Absorbance wavelength limits (nm)
    public const int MIN_MONOCHROMATOR_ABS_WAVELENGTH = 230; // From pm5Processor.ts line 897
    public const int MAX_MONOCHROMATOR_ABS_WAVELENGTH = 1000; // From pm5Processor.ts line 898

    // Luminescence wavelength limits (nm)
    public const int MAX_MONOCHROMATOR_LUM_WAVELENGTH = 1000; // From pm5Processor.ts line 903
    public const int MIN_MONOCHROMATOR_EMISSION_START_WAVELENGTH = 245; // From pm5Processor.ts line 1155
    /// <summary>
    /// As with excitation, the end floor is the start floor plus one (245 + 1 = 246).
    /// </summary>
    public const int MIN_MONOCHROMATOR_EMISSION_END_WAVELENGTH = 246;   // From pm5Processor.ts line 1156

    // Spectrum parameters (nm)
    public const int MIN_SPECTRUM_STEP = 1;  // Updated based on firmware limits (1-100nm range)
    /// <summary>
    /// The step must lie within 1 to 100 nm inclusive, so a step of 0 is rejected.
    /// </summary>
    public const int MAX_SPECTRUM_STEP = 100;  // Updated based on firmware limits (1-100nm range)
    public const int MIN_FLUORESCENCE_WAVELENGTH_SHIFT = 15; // From pm5Processor.ts line 894

    // Path length correction parameters (mm)
    public const double MIN_PATHLENGTH_CORRECTION = 0.0;  // From pm5Processor.ts line 332
    public const double MAX_PATHLENGTH_CORRECTION = 20.0; // From pm5Processor.ts line 333
    
    // Integration time limits (μs)
    public const int MIN_EMISSION_TIME_ALPHA = 50; // From pm5Processor.ts line 896 (based on factory calibration)

    // Excitation/settling/delay times (μs)
    public const int MIN_EXCITATION_TIME = 0;   // From pm5Processor.ts line 182
    /// <summary>
    /// Excitation and settling times share the same 0 to 1000 μs range.
    /// </summary>
    public const int MAX_EXCITATION_TIME = 1000; // From pm5Processor.ts line 183
    public const int MIN_SETTLING_TIME = 0;     // From pm5Processor.ts line 184
    public const int MAX_SETTLING_TIME = 1000; // From pm5Processor.ts line 185
    public const int MIN_SHAKE_TIME = 0; // From pm5Processor.ts line 182
    /// <summary>
    /// The hour cap and the 59 minute/second cap together give 1:59:59, i.e. 3600 + 59 × 60 + 59 =
    /// 7199 s = 7,199,000 ms.
    /// </summary>
    public const int MAX_SHAKE_HOURS = 1;
    public const int MAX_SHAKE_TIME = 59;  // From pm5Processor.ts line 184

    // Convert limits to milliseconds as integers
    /// <summary>
    /// Minimum shake time in milliseconds (1000ms = 1s)
    /// </summary>
    public const int MIN_SHAKE_TIME_MILLIS = 1000;

    /// <summary>
    /// Maximum shake time in milliseconds (01:59:59 hours = 7,199,000ms)
    /// </summary>
    public const int MAX_SHAKE_TIME_MILLIS = 7199000;

    public const int MIN_DELAY_TIME = 0;
    /// <summary>
    /// The hour cap of 99 with 59 minutes and seconds gives 99 × 3600 + 3599 = 359,999 s =
    /// 359,999,000 ms, which still fits in an int.
    /// </summary>
    public const int MAX_DELAY_HOURS = 99;
    public const int MAX_DELAY_TIME = 59;

    /// <summary>
    /// Minimum delay time in milliseconds (1000ms = 1s)
    /// </summary>
    public const int MIN_DELAY_TIME_MILLIS = 1000;

    /// <summary>
    /// Maximum delay time in milliseconds (99:59:59 hours = 359,999,000ms)
    /// </summary>
    public const int MAX_DELAY_TIME_MILLIS = 359999000;

    // DEFAULTS
        /// <summary>
        /// Default delay time in milliseconds (01:00 minutes)
        /// </summary>
        public const int DEFAULT_DELAY_TIME = 60000;
        
    // Measurement parameters (μs)
    public const int MIN_MEASUREMENT_TIME = 1; 
    /// <summary>
    /// Measurement time runs from 1 to 5000 μs; zero is not allowed, unlike excitation and
    /// settling.
    /// </summary>
    public const int MAX_MEASUREMENT_TIME = 5000; // From pm5Processor.ts line 177
    
    // Measurement height parameters (mm)
    public const double MIN_MEASUREMENT_HEIGHT_BOTTOM = -1.0;
    /// <summary>
    /// The bottom height may go below zero, down to −1 mm, while the top height starts at 0 mm.
    /// </summary>
    public const double MAX_MEASUREMENT_HEIGHT_BOTTOM = 5.0;
    public const double MIN_MEASUREMENT_HEIGHT_TOP = 0.0;
    public const double MAX_MEASUREMENT_HEIGHT_TOP = 20.0;
    
    // Kinetic parameters
    public const int MIN_KINETIC_CYCLES = 1;
    public const int MAX_KINETIC_CYCLES = 1000;
    public const int DEFAULT_KINETIC_CYCLES = 5;
    public const int DEFAULT_KINETIC_CYCLE_TIME_MILLIS = 0;

    // Defaults
    public const EnumTypes.ShakeDirection DEFAULT_SHAKE_MODE = EnumTypes.ShakeDirection.Orbital;
    public const EnumTypes.ShakeSpeed DEFAULT_SHAKE_SPEED = EnumTypes.ShakeSpeed.MEDIUM;
    /// <summary>
    /// 60,000 ms is one minute, which lies inside the 1000 to 7,199,000 ms shake range above.
    /// </summary>
    public const int DEFAULT_SHAKE_DURATION = 60000; // Default shake duration (in milliseconds) to 1 minute
    // Optical adaptation constraints
    public const int STOP_FI_SIGNAL_SATURATION_LIMIT = 1; // Minimum photon count threshold for optical adaptation
    /// <summary>
    /// These caps are ints, so none may be raised past int.MaxValue (2,147,483,647) without
    /// widening the type.
    /// </summary>
    public const int MAX_FI_SINGLE_STANDARD_LIMIT = 1_000_000_000;
    public const int MAX_FI_SINGLE_WELL_SCAN_LIMIT = 1_000_000_000;
    public const int MAX_FI_EMISSION_SCAN_LIMIT = 1_000_000_000;
    public const int MAX_FI_EXCITATION_SCAN_LIMIT = 1_000_000_000;
    public const int MAX_FI_DUAL_EMISSION_SEQUENTIAL_LIMIT = 1_000_000_000;
    public const int MAX_FI_DUAL_EXCITATION_SEQUENTIAL_LIMIT = 1_000_000_000;
    public const int MAX_FI_DUAL_ALL_SEQUENTIAL_LIMIT = 1_000_000_000;
    public const int MAX_FI_DUAL_EMISSION_SIMULTANEOUS_LIMIT = 1_000_000_000;
    public const int MAX_FI_DUAL_EXCITATION_SIMULTANEOUS_LIMIT = 1_000_000_000;
    public const int MAX_FI_DUAL_ALL_SIMULTANEOUS_LIMIT = 1_000_000_000;

}
