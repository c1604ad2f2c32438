/*
 * Gives a flat summary of a plate type with plain values instead of PartialType wrappers. Its
 * timestamps are DateTime values, not strings as in PlateTypeDto.
 */
using AutoMapper;
using System;

namespace BRITELIX.Entities.Dtos
{
    public class PlateTypeSummaryDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Format may be null.
        /// </summary>
        public int? Format { get; set; }
        public string color { get; set; }
        public bool isFactoryPreset { get; set; }
        public DateTime CreatedAt { get; set; }
        public string CreatedBy { get; set; }
        public DateTime LastModifiedAt { get; set; }
        public string LastModifiedBy { get; set; }
    }
}
