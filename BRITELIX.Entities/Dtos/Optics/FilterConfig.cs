/*
 * A Photometrics set plus the id of an optical filter, kept as a string.
 */
using BRITELIX.Entities;

namespace BRITELIX.Entities.Dtos.Optics
{
    public class FilterConfig : Photometrics 
    {

        public PartialType<string> OpticalFilterId { get; set; }
    }

}
