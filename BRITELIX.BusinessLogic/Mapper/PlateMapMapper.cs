/*
 * Converts a plate map entity into its transfer object with AutoMapper, then maps the defined
 * sample groups, the plate type and the well-to-group pairs again and assigns them explicitly, so
 * these nested members come from their own mappings. A null entity returns null without calling
 * the mapper.
 */
using AutoMapper;
using BRITELIX.Entities;
using BRITELIX.Entities.Dtos;

namespace BRITELIX.BusinessLogic.Mapper
{
    public class PlateMapMapper
    {
        /// <summary>
        /// Maps from Entity to DataTransferObject
        /// </summary>
        /// <param name="mapper"></param>
        /// <param name="plateMap"></param>
        /// <returns></returns>
        public static PlateMapDto? MapFromEntityToDto(IMapper mapper, PlateMap plateMap)
        {
            PlateMapDto? plateMapDto = plateMap != null ? mapper.Map<PlateMap, PlateMapDto>(plateMap) : null;

            if (plateMap != null && plateMapDto != null)
            {
                // Null defined groups stay null instead of becoming an empty list.
                plateMapDto.DefinedSampleGroups = plateMap.DefinedSampleGroups != null ? mapper.Map<List<SampleGroup>, List<SampleGroupDto>>(plateMap.DefinedSampleGroups) : null;
                plateMapDto.PlateType = mapper.Map<PlateType, PlateTypeDto>(plateMap.PlateType);
                plateMapDto.Map = mapper.Map<List<KeyValuePair<string, SampleGroup>>, List<KeyValuePair<string, SampleGroupDto>>>(plateMap.Map);
            }

            return plateMapDto;
        }

    }
}
