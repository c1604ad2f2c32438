// BRITELIX.Entities/SeedingData/PlateTypesSeedData.cs

using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.Entities.SeedingData;

public class PlateTypesSeedData
{
    public static List<PlateType> Seeds()
    {
        return new List<PlateType>
        {
            // SBS-format plates, dimensions in mm
            new()
            {
                Guid = Guid.NewGuid(),
                Name = "96 Well Plate Black F-Bottom",
                IsFactoryPreset = true,
                IsServiceType = false,
                WellsX = 12,
                WellsY = 8,
                WellShapeTop = WellShapeTop.ROUND,
                WellShapeBottom = WellShapeBottom.F_BOTTOM,
                WellSpacing = 9,
                WellVolume = 340,
                CornerWell1X = 14.38,
                CornerWell1Y = 11.24,
                CornerWell2X = 113.38,
                CornerWell2Y = 11.24,
                CornerWell3X = 14.38,
                CornerWell3Y = 74.24,
                CornerWell4X = 113.38,
                CornerWell4Y = 74.24,
                Height = 14.4,
                WellDepth = 10.9,
                FlangeHeight = 2.5,
                WellDiameterTop = 6.96,
                WellDiameterBottom = 6.4,
                IsProtrusionVisible = false,
                PlateColor = PlateColor.BLACK,
                BottomTransparency = PlateBottomTransparency.OPAQUE,
                CreatedBy = "system",
                LastModifiedBy = "system"
            },
            new()
            {
                Guid = Guid.NewGuid(),
                Name = "96 Well Plate Clear F-Bottom",
                IsFactoryPreset = true,
                IsServiceType = false,
                WellsX = 12,
                WellsY = 8,
                WellShapeTop = WellShapeTop.ROUND,
                WellShapeBottom = WellShapeBottom.F_BOTTOM,
                WellSpacing = 9,
                WellVolume = 340,
                CornerWell1X = 14.38,
                CornerWell1Y = 11.24,
                CornerWell2X = 113.38,
                CornerWell2Y = 11.24,
                CornerWell3X = 14.38,
                CornerWell3Y = 74.24,
                CornerWell4X = 113.38,
                CornerWell4Y = 74.24,
                Height = 14.4,
                WellDepth = 10.9,
                FlangeHeight = 2.5,
                WellDiameterTop = 6.96,
                WellDiameterBottom = 6.4,
                IsProtrusionVisible = false,
                PlateColor = PlateColor.CLEAR,
                BottomTransparency = PlateBottomTransparency.CLEAR,
                CreatedBy = "system",
                LastModifiedBy = "system"
            },
            new()
            {
                Guid = Guid.NewGuid(),
                Name = "384 Well Plate White F-Bottom",
                IsFactoryPreset = true,
                IsServiceType = false,
                WellsX = 24,
                WellsY = 16,
                WellShapeTop = WellShapeTop.SQUARE,
                WellShapeBottom = WellShapeBottom.F_BOTTOM,
                WellSpacing = 4.5,
                WellVolume = 110,
                CornerWell1X = 12.13,
                CornerWell1Y = 8.99,
                CornerWell2X = 115.63,
                CornerWell2Y = 8.99,
                CornerWell3X = 12.13,
                CornerWell3Y = 76.49,
                CornerWell4X = 115.63,
                CornerWell4Y = 76.49,
                Height = 14.4,
                WellDepth = 11.5,
                FlangeHeight = 2.5,
                WellDiameterTop = 3.7,
                WellDiameterBottom = 3.3,
                IsProtrusionVisible = false,
                PlateColor = PlateColor.WHITE,
                BottomTransparency = PlateBottomTransparency.OPAQUE,
                CreatedBy = "system",
                LastModifiedBy = "system"
            }
        };
    }
}
