/*
 * Holds an auto-export definition, with each setting wrapped in PartialType, and validates itself
 * for a given workflow mode. Call IsValid first. It builds an AutoExportValidator for the mode and
 * stores the result, which ValidationResult() then returns until the next IsValid call.
 */
using System;
using FluentValidation.Results;
using BRITELIX.Entities.Dtos.Validators.AutoExports;
using BRITELIX.Entities;

namespace BRITELIX.Entities.Dtos.Exports
{
    public class AutoExportDto
    {
        /// <summary>
        /// Null until IsValid runs, and replaced on each later IsValid call.
        /// </summary>
        private ValidationResult validationResult;
        
        public PartialType<Guid> Id { get; set; }
        public PartialType<string> FileName { get; set; }
        public PartialType<EnumTypes.FileParameters[]> FilenameParameters { get; set; }
        /// <summary>
        /// Starts as LIST when no type is assigned.
        /// </summary>
        public PartialType<EnumTypes.ExportType> Type { get; set; } = EnumTypes.ExportType.LIST;
        public PartialType<EnumTypes.ExportLayoutType> LayoutType { get; set; }
        public PartialType<EnumTypes.ExportFormat> Format { get; set; }
        public PartialType<EnumTypes.Delimiter?> Delimiter { get; set; }
        public PartialType<Guid?> ProtocolId { get; set; }
        public PartialType<Guid?> ProtocolVersion { get; set; }
        public PartialType<string> CreatedBy { get; set; }
        public PartialType<DateTime> CreatedAt { get; set; }
        public PartialType<string> LastModifiedBy { get; set; }
        public PartialType<DateTime> LastModifiedAt { get; set; }

        public ValidationResult ValidationResult() { return this.validationResult; }

        public bool IsValid(EnumTypes.WorkFlowMode operationType)
        {
            this.validationResult = new AutoExportValidator(operationType).Validate(this);
            // The null check makes a missing result count as invalid instead of throwing.
            return this.validationResult != null && this.validationResult.IsValid;
        }
    }
}
