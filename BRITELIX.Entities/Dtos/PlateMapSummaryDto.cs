/*
 * Holds a short, flat listing of a plate map that refers to its plate type only by Guid.
 */
using System;
using System.Text.Json.Serialization;

namespace BRITELIX.Entities.Dtos
{
    public class PlateMapSummaryDto
    {
        /// <summary>
        /// In System.Text.Json, this property is read and written under the name "guid".
        /// </summary>
        [JsonPropertyName("guid")]
        public Guid PlateMapId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid PlateType { get; set; }
    }
}
