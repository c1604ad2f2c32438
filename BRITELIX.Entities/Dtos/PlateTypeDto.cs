/*
 * Extends the plate geometry with identity, preset flags and audit strings. IsValid checks the
 * object for a given workflow mode and keeps the result, which ValidationResult() then returns.
 */
using AutoMapper;
using BRITELIX.Entities.Dtos.Validators.PlateType;
using FluentValidation.Results;
using System;

namespace BRITELIX.Entities.Dtos
{
    public class PlateTypeDto : PlateDimensions
    {
        public PartialType<Guid> Guid { get; set; }
        public PartialType<string> Name { get; set; }
        public PartialType<bool> IsFactoryPreset { get; set; }
        public PartialType<bool> IsServiceType { get; set; }
        public PartialType<string> CreatedAt { get; set; }
        public PartialType<string> CreatedBy { get; set; }
        public PartialType<string> LastModifiedAt { get; set; }
        public PartialType<string> LastModifiedBy { get; set; }
        /// <summary>
        /// Format is always worked out from the grid size, and the setter throws away any assigned
        /// value.
        /// </summary>
        public PartialType<int?> Format { get => WellsX.Value * WellsY.Value; set { } }
 
        /// <summary>
        /// This stays null until IsValid is first called, and each later call replaces it.
        /// </summary>
        private ValidationResult validationResult = null;

        public ValidationResult ValidationResult()

        {
            return validationResult;
        }
 
        public bool IsValid(EnumTypes.WorkFlowMode operationType)
        {
            PlateTypeValidator validator = new PlateTypeValidator(operationType);
            validationResult = validator.Validate(this);

            // The check returns false if the validator gives back null.
            return validationResult?.IsValid == true;

        }
    }
    }
