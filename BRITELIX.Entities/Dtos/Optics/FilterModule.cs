/*
 * Excitation and emission filter configs, each with a second slot, plus two dichroic mirror
 * entries held as strings. Every slot is wrapped in PartialType.
 */
using BRITELIX.Entities;

namespace BRITELIX.Entities.Dtos.Optics
{
    public class FilterModule
    {
        public PartialType<FilterConfig> Excitation { get; set; }
        public PartialType<FilterConfig> Excitation2 { get; set; }
        public PartialType<FilterConfig> Emission { get; set; }
        public PartialType<FilterConfig> Emission2 { get; set; }
        public PartialType<string> DichroicMirror { get; set; }
        public PartialType<string> DichroicMirror2 { get; set; }
    }

}
