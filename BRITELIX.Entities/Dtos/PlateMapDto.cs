/*
 * Carries a named plate map, which links a plate type and a target well format to sample groups
 * placed by string keys, together with its audit fields.
 */
using AutoMapper;
using Macross.Json.Extensions;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.Entities.Dtos
{
    public class PlateMapDto
    {
        public PartialType<Guid> Id { get; set; }
        public PartialType<string> Name { get; set; }
        public PartialType<string> Description { get; set; }
        public PartialType<List<SampleGroupDto>> DefinedSampleGroups { get; set; }
        /// <summary>
        /// Because this is a list of pairs and not a dictionary, the same key may appear more than
        /// once.
        /// </summary>
        public PartialType<List<KeyValuePair<string, SampleGroupDto>>> Map { get; set; }
        public PartialType<PlateTypeDto> PlateType { get; set; } 
        public PartialType<WellCoordinates> TargetFormat { get; set; }
        public PartialType<string> CreatedBy { get; set; }
        public PartialType<string> LastModifiedBy { get; set; }
        /// <summary>
        /// Both timestamps default to the time the object is built, and set values replace them.
        /// </summary>
        public PartialType<DateTime> CreatedAt { get; set; } = DateTime.UtcNow;
        public PartialType<DateTime> LastModifiedAt { get; set; } = DateTime.UtcNow;

    }
}
