/*
 * Describes the physical layout of a microplate as a set of fields that PlateTypeDto inherits,
 * each wrapped in PartialType. The fields cover the plate's colour, bottom transparency and well
 * geometry: depth, top and bottom diameters and shapes, spacing and volume. They also hold the
 * well grid size, the X and Y positions of four corner wells, and the flange and plate heights.
 */
using AutoMapper;

namespace BRITELIX.Entities.Dtos
{
    public class PlateDimensions
    {
        public PartialType<bool?> IsProtrusionVisible { get; set; }
        public PartialType<EnumTypes.PlateColor?> PlateColor { get; set; }
        public PartialType<EnumTypes.PlateBottomTransparency> BottomTransparency { get; set; }
        public PartialType<double?> WellDepth { get; set; }
        public PartialType<double?> WellDiameterBottom { get; set; }
        public PartialType<double?> WellDiameterTop { get; set; }
        public PartialType<EnumTypes.WellShapeBottom> WellShapeBottom { get; set; }
        public PartialType<EnumTypes.WellShapeTop> WellShapeTop { get; set; }
        public PartialType<double> WellSpacing { get; set; }
        public PartialType<int> WellVolume { get; set; }
        /// <summary>
        /// PlateTypeDto multiplies WellsX by WellsY to get Format, so a 12 by 8 grid gives 96.
        /// </summary>
        public PartialType<int> WellsX { get; set; }
        public PartialType<int> WellsY { get; set; }
        /// <summary>
        /// The four numbered corner wells each hold an X and a Y coordinate, and any of them may be
        /// null.
        /// </summary>
        public PartialType<double?> CornerWell1X { get; set; }
        public PartialType<double?>  CornerWell1Y { get; set; }
        public PartialType<double?> CornerWell2X { get; set; }
        public PartialType<double?> CornerWell2Y { get; set; }
        public PartialType<double?> CornerWell3X { get; set; }
        public PartialType<double?> CornerWell3Y { get; set; }
        public PartialType<double?> CornerWell4X { get; set; }
        public PartialType<double?> CornerWell4Y { get; set; }
        public PartialType<double?> FlangeHeight { get; set; }
        public PartialType<double?> Height { get; set; }
    }
}
