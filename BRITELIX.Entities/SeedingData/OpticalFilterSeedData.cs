// BRITELIX.Entities/SeedingData/OpticalFilterSeedData.cs

using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.Entities.SeedingData;

public class OpticalFilterSeedData
{
    public static List<OpticalFilter> Seeds()
    {
        return new List<OpticalFilter>
        {
            new()
            {
                Id = Guid.NewGuid(),
                Name = "Ex 340/30",
                Barcode = "FLT-340-30",
                Description = "Excitation filter 340 nm",
                Central_Wavelength = 340,
                Bandwidth = 30,
                Transmittance = 70,
                PolarizationType = PolarizationType.NONE,
                OpticsOrigin = OpticsOrigin.FACTORY_PRESET,
                SupportedMeasurements = [OpticalFilterSupportedMeasurements.FI, OpticalFilterSupportedMeasurements.ABF],
                Created_By = "system",
                Last_Modified_By = "system"
            },
            new()
            {
                Id = Guid.NewGuid(),
                Name = "Ex 485/20",
                Barcode = "FLT-485-20",
                Description = "Excitation filter 485 nm",
                Central_Wavelength = 485,
                Bandwidth = 20,
                Transmittance = 80,
                PolarizationType = PolarizationType.NONE,
                OpticsOrigin = OpticsOrigin.FACTORY_PRESET,
                SupportedMeasurements = [OpticalFilterSupportedMeasurements.FI, OpticalFilterSupportedMeasurements.FP],
                Created_By = "system",
                Last_Modified_By = "system"
            },
            new()
            {
                Id = Guid.NewGuid(),
                Name = "Em 535/25",
                Barcode = "FLT-535-25",
                Description = "Emission filter 535 nm",
                Central_Wavelength = 535,
                Bandwidth = 25,
                Transmittance = 80,
                PolarizationType = PolarizationType.NONE,
                OpticsOrigin = OpticsOrigin.FACTORY_PRESET,
                SupportedMeasurements = [OpticalFilterSupportedMeasurements.FI, OpticalFilterSupportedMeasurements.FP, OpticalFilterSupportedMeasurements.Lum],
                Created_By = "system",
                Last_Modified_By = "system"
            },
            new()
            {
                Id = Guid.NewGuid(),
                Name = "Abs 450/10",
                Barcode = "FLT-450-10",
                Description = "Absorbance filter 450 nm",
                Central_Wavelength = 450,
                Bandwidth = 10,
                Transmittance = 60,
                PolarizationType = PolarizationType.NONE,
                OpticsOrigin = OpticsOrigin.FACTORY_PRESET,
                SupportedMeasurements = [OpticalFilterSupportedMeasurements.Abs, OpticalFilterSupportedMeasurements.ABF],
                Created_By = "system",
                Last_Modified_By = "system"
            }
        };
    }
}
