// BRITELIX.Entities/SeedingData/MirrorsSeedData.cs

namespace BRITELIX.Entities.SeedingData;

/// <summary>
/// Supplies a fixed catalogue of six mirror records for seeding; the class holds no state, so Seeds
/// can be called any number of times.
/// </summary>
public class MirrorsSeedData
{
    /// <summary>
    /// Each call builds a new list with fresh Guid ids, so two calls give records with the same
    /// names and wavelengths but different ids, and seeding code that runs twice inserts duplicates
    /// rather than matching existing rows.
    /// </summary>
    public static List<Mirror> Seeds()
    {
        // The last two entries have identical wavelength values and differ only in Name.
        return new List<Mirror>
        {
            new()
            {
                // In every entry the reflect band ends below the cut-on value and the transmit
                // band starts above it; for example, DLP 400 reflects 300 to 380 and transmits
                // from 410. Cut_On_Wavelength need not match the number in the name: DLP 500 uses
                // 505.
                Id = Guid.NewGuid(),
                Name = "DLP 400",
                Cut_On_Wavelength = 400,
                Reflect_Lower_Wavelength = 300,
                Reflect_Upper_Wavelength = 380,
                Transmit_Lower_Wavelength = 410,
                Transmit_Upper_Wavelength = 700
            },

            new()
            {
                Id = Guid.NewGuid(),
                Name = "DLP 455",
                Cut_On_Wavelength = 455,
                Reflect_Lower_Wavelength = 350,
                Reflect_Upper_Wavelength = 430,
                Transmit_Lower_Wavelength = 465,
                Transmit_Upper_Wavelength = 700
            },
            new()
            {
                Id = Guid.NewGuid(),
                Name = "DLP 500",
                Cut_On_Wavelength = 505,
                Reflect_Lower_Wavelength = 450,
                Reflect_Upper_Wavelength = 492,
                Transmit_Lower_Wavelength = 520,
                Transmit_Upper_Wavelength = 550
            },
            new()
            {
                Id = Guid.NewGuid(),
                Name = "DLP 590",
                Cut_On_Wavelength = 590,
                Reflect_Lower_Wavelength = 540,
                Reflect_Upper_Wavelength = 575,
                Transmit_Lower_Wavelength = 610,
                Transmit_Upper_Wavelength = 640
            },
            new()
            {
                Id = Guid.NewGuid(),
                Name = "DLP 660",
                Cut_On_Wavelength = 660,
                Reflect_Lower_Wavelength = 520,
                Reflect_Upper_Wavelength = 620,
                Transmit_Lower_Wavelength = 670,
                Transmit_Upper_Wavelength = 690
            },
            new()
            {
                Id = Guid.NewGuid(),
                Name = "DLP 660A",
                Cut_On_Wavelength = 660,
                Reflect_Lower_Wavelength = 520,
                Reflect_Upper_Wavelength = 620,
                Transmit_Lower_Wavelength = 670,
                Transmit_Upper_Wavelength = 690
            }
        };
    }
}
