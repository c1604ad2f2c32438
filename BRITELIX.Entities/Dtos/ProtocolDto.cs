/*
 * Holds a protocol's data as partially present fields and validates it one protocol step at a
 * time. IsValid chooses the work by step. The operation steps turn the JSON measurement sequence
 * into operation DTOs and check them in order. The calculation step does the same for the
 * evaluation sequence through ValidateCalculation, while auto-export and the remaining steps use
 * their own validators. ValidateCalculation and ValidatePlateMap both read and extend the shared
 * validationResult field and append text to ErrorMessages, so ValidationResult() reports whatever
 * the last IsValid call left there. The two mapping methods convert between the serialized
 * JsonObject lists and the non-serialized DTO lists, one direction each.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using ErrorOr;
using FluentValidation.Results;
using Microsoft.Extensions.Configuration;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.Dtos.Exports;
using BRITELIX.Entities.Dtos.UIMapper;
using BRITELIX.Entities.Dtos.Validators;
using BRITELIX.Entities.Dtos.Validators.Calculations;
using BRITELIX.Entities.Dtos.Validators.Operations;
using BRITELIX.Entities.Dtos.Validators.Protocols;
using BRITELIX.Entities.Extensions;
using BRITELIX.Entities.HelperClasses;
using BRITELIX.ErrorLogger;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Net.Http.Headers;
using System.Text.Json;
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.Entities.Dtos;

public class ProtocolDto
{
    /// <summary>
    /// Gets or sets the list of error messages associated with this operation.
    /// </summary>
    [JsonIgnore]
    public List<string> ErrorMessages { get; set; } = new List<string>();
    /// <summary>
    /// Messages accumulate across calls, and nothing in this class clears the list, so a second
    /// IsValid call adds to the messages left by the first.
    /// </summary>
    private static readonly ILoggingProvider _logger = LoggingProvider.Instance;
    /// <summary>
    /// Shared by IsValid, ValidateCalculation and ValidatePlateMap, which each replace it or append
    /// failures to it; it stays null until some validator has run on this instance.
    /// </summary>
    private ValidationResult? validationResult = null;
    /// <summary>
    /// Every property is a PartialType; its Value is what validation reads, and the mapping methods
    /// also check IsPresent before converting a list.
    /// </summary>
    public PartialType<Guid?> Id { get; set; }
    public PartialType<Guid?> Version { get; set; }
    public PartialType<string> Name { get; set; }
    public PartialType<string> Description { get; set; }
    public PartialType<List<AutoExportDto>?> AutoExports { get; set; }
    public PartialType<List<string>?> ElectronicSignatures { get; set; }
    [JsonIgnore]
    public PartialType<List<CalculationDto>?> EvaluationSequenceDtos { get; set; }
    public PartialType<List<JsonObject>?> EvaluationSequence { get; set; }
    [JsonIgnore]
    public PartialType<List<OperationDto>?> MeasurementSequenceDtos { get; set; }
    public PartialType<List<JsonObject>?> MeasurementSequence { get; set; }
    public PartialType<int> PlateFormat { get; set; }
    public PartialType<PlateMapDto?> PlateMap { get; set; }
    public PartialType<PlateTypeDto?> PlateType { get; set; }
    public PartialType<string> CreatedAt { get; set; }
    public PartialType<string> CreatedBy { get; set; }
    public PartialType<string> LastModifiedAt { get; set; }
    public PartialType<string> LastModifiedBy { get; set; }
    public PartialType<DateTime?> DeletedAt { get; set; }
    public PartialType<string?> DeletedBy { get; set; }
    public PartialType<bool> IsFactoryPreset { get; set; }
    public PartialType<bool> IsCurrent { get; set; }
    public PartialType<List<string>?> Optics { get; set; }
    /// <summary>
    /// Validates a plate map for the provided calculation and sets the error message
    /// </summary>
    private void ValidatePlateMap(CalculationDto calculation)
    {
        // A missing plate map or map leaves this null and the check is skipped, so only a present
        // map can fail it.
        List<KeyValuePair<string, SampleGroupDto>> mapEntities = PlateMap.Value?.Map.Value;
        if (mapEntities != null)
        {
            var seperator = "||";
            // Passes when any entry's sample type fits the calculation: BLANK for a Blank
            // calculation, STANDARD for a Standard_Curve one; callers reach this only for those
            // two types.
            if (!mapEntities.Any(item =>
                (calculation.Type.Value == CalculationType.Blank && item.Value.Type.Value == SampleType.BLANK)
                    || (calculation.Type.Value == CalculationType.Standard_Curve && item.Value.Type.Value == SampleType.STANDARD)))
            {
                // Appends to the result ValidateCalculation has just built, which makes it
                // invalid; the stored message then holds every error so far, joined by the
                // separator.
                validationResult?.Errors.Add(new ValidationFailure { ErrorMessage = "PlateMap:Invalid" });
                ErrorMessages.Add(calculation.Type.Value.ToString() + validationResult?.ToString(seperator));
            }
        }
    }
    /// <summary>
    /// Validates the calculation.
    /// </summary>
    /// <param name="workFlowMode">The work flow mode.</param>
    /// <param name="factory">The factory.</param>
    /// <param name="cal">The cal.</param>
    private void ValidateCalculation(WorkFlowMode workFlowMode, ValidatorFactory factory, CalculationDto cal)
    {
        // A calculation without attributes is skipped entirely, leaving validationResult and
        // ErrorMessages as they were.
        if (cal.Attributes.Value != null)
        {
            // The general calculation validator runs first; if it fails, all its errors are
            // reported as one message prefixed with the calculation type.
            validationResult = new CalculationValidator().Validate(cal);
            if (ErrorMessages == null)
            {
                ErrorMessages = new List<string>();
            }
            if (!validationResult.IsValid)
            {
                ErrorMessages.Add(cal.Type.Value.ToString() + validationResult.ToString("||"));
            }

            if (cal != null)
            {
                if (cal.Attributes.Value != null)
                {
                    // The type-specific validator replaces validationResult; the general result is
                    // held in calculationResult and its errors are merged back afterwards, so a
                    // general failure also blocks the ProtocolList checks below.
                    IValidatorStrategy validatorStrategy = factory.GetValidator(cal.Type.Value);
                    var calculationResult = validationResult;
                    validationResult = validatorStrategy.Validate(cal.Attributes.Value);
                    if (!validationResult.IsValid && validationResult.Errors.Count > 0)
                    {
                        foreach (var validationFailure in validationResult.Errors)
                        {
                            // Type-specific failures are reported one message each, unlike the
                            // single joined message used for general failures.
                            ErrorMessages.Add(validationFailure.ToString());
                        }
                    }
                    foreach (var calculationFailure in calculationResult.Errors)
                        validationResult.Errors.Add(calculationFailure);

                    // The cross-reference checks run only in ProtocolList mode and only when both
                    // validators passed.
                    if (validationResult.IsValid && workFlowMode == WorkFlowMode.ProtocolList)
                    {
                        dynamic orginalAttributes = null;
                        bool errorFlag = false;
                        string destinationX = string.Empty;
                        string destinationY = string.Empty;
                        string sourceX = string.Empty;
                        string sourceY = string.Empty;
                        int indexX = 0;
                        int indexY = 0;
                        string formulaX = string.Empty;
                        string formulaY = string.Empty;
                        string seperator = "||";
                        // Only Basic arithmetic has a Y operand. OperationX and OperationY are
                        // strings of the form destination||index||source, so "D||3||Read" gives
                        // destination "D", index 3 and source "Read"; when a second part exists,
                        // it must be an integer and a third part must follow.
                        if (cal.Type.Value == CalculationType.Basic)
                        {
                            orginalAttributes = (BasicArithmeticDto)cal.Attributes.Value!;
                            string basicArithmeticFormula = !string.IsNullOrEmpty(orginalAttributes.ValueX.Value) ? orginalAttributes.ValueX.Value : "";
                            string basicArithmeticFormulaY = !string.IsNullOrEmpty(orginalAttributes.ValueY.Value) ? orginalAttributes.ValueY.Value : "";
                            formulaX = basicArithmeticFormula;
                            formulaY = basicArithmeticFormulaY;
                            string[] resultsY = orginalAttributes?.OperationY.Value?.Split(seperator);
                            if (resultsY != null && resultsY.Length > 0)
                            {
                                destinationY = resultsY[0];
                                if (resultsY != null && resultsY.Length > 1)
                                {
                                    indexY = Convert.ToInt32(resultsY[1]);
                                    sourceY = resultsY[2];
                                }
                            }
                        }
                        else if (cal.Type.Value == CalculationType.Blank)
                        {
                            orginalAttributes = (BlankCorrectionDto)cal.Attributes.Value!;
                            formulaX = !string.IsNullOrEmpty(orginalAttributes.valueX.Value) ? orginalAttributes.valueX.Value : "";
                            ValidatePlateMap(cal);
                        }
                        else if (cal.Type.Value == CalculationType.Statistic)
                        {
                            orginalAttributes = (StatisticsDto)cal.Attributes.Value!;
                            formulaX = !string.IsNullOrEmpty(orginalAttributes.valueX.Value) ? orginalAttributes.valueX.Value : "";
                        }
                        else if (cal.Type.Value == CalculationType.Kinetic_Statistics)
                        {
                            // Kinetic statistics only get an X source check; any type not listed
                            // leaves orginalAttributes null, so no source is parsed or checked.
                            orginalAttributes = (KineticStatisticsDto)cal.Attributes.Value!;
                        }
                        else if (cal.Type.Value == CalculationType.Standard_Curve)
                        {
                            orginalAttributes = (StandardCurveDto)cal.Attributes.Value!;
                            ValidatePlateMap(cal);
                        }

                        // Because orginalAttributes is dynamic, OperationX is looked up at run
                        // time on whichever attributes type was cast above.
                        string[] resultsX = orginalAttributes?.OperationX.Value?.Split(seperator);
                        if (resultsX != null && resultsX.Length > 0)
                        {
                            destinationX = resultsX[0];
                            if (resultsX != null && resultsX.Length > 1)
                            {
                                indexX = Convert.ToInt32(resultsX[1]);
                                sourceX = resultsX[2];
                            }
                        }
                        // A Statistic calculation must have a non-empty ValueX formula.
                        if (cal.Type.Value == CalculationType.Statistic)
                        {
                            if (string.IsNullOrEmpty(formulaX))
                            {
                                validationResult.Errors.Add(new ValidationFailure { ErrorMessage = "Sample Type:Invalid" });
                                ErrorMessages.Add(cal.Type.Value.ToString() + validationResult.ToString(seperator));
                            }
                        }
                        // The destination decides where the source must exist. An operation type
                        // name means a lookup in the measurement sequence, a calculation type name
                        // means the evaluation sequence, and USER_DEFINED_VALUE only needs a
                        // formula. ToEnumValue gives null when the text names no member of that
                        // enum.
                        if (!string.IsNullOrEmpty(destinationX))
                        {
                            if (destinationX.ToEnumValue<OperationType>() != null)
                            {
                                errorFlag = IsSourceOperationValid(indexX, sourceX);
                            }
                            else if (destinationX.ToEnumValue<CalculationType>() != null)
                            {
                                errorFlag = IsSourceCalculationValid(indexX, sourceX);
                            }
                            else if (destinationX.ToEnumValue<CalculationDataSource>() != null && destinationX.ToEnumValue<CalculationDataSource>() == CalculationDataSource.USER_DEFINED_VALUE)
                            {
                                errorFlag = !string.IsNullOrEmpty(formulaX);
                            }
                            // A destination matching none of the three cases leaves errorFlag
                            // false, so it is reported as an invalid source.
                            if (!errorFlag)
                            {
                                validationResult.Errors.Add(new ValidationFailure { ErrorMessage = "SourceX:Invalid" });
                                ErrorMessages.Add(cal.Type.Value + validationResult.ToString(seperator));
                            }
                        }
                        // errorFlag is not reset before the Y check, so a Y destination matching
                        // none of the three cases takes the outcome of the X check.
                        if (!string.IsNullOrEmpty(destinationY))
                        {

                            if (destinationY.ToEnumValue<OperationType>() != null)
                            {
                                errorFlag = IsSourceOperationValid(indexY, sourceY);
                            }
                            else if (destinationY.ToEnumValue<CalculationType>() != null)
                            {
                                errorFlag = IsSourceCalculationValid(indexY, sourceY);
                            }
                            else if (destinationY.ToEnumValue<CalculationDataSource>() != null && destinationY.ToEnumValue<CalculationDataSource>() == CalculationDataSource.USER_DEFINED_VALUE)
                            {
                                errorFlag = !string.IsNullOrEmpty(formulaY);
                            }
                            if (!errorFlag)
                            {
                                validationResult.Errors.Add(new ValidationFailure { ErrorMessage = "SourceY:Invalid" });
                                ErrorMessages.Add(cal.Type.Value + validationResult.ToString(seperator));
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Determines whether [is source operation valid] [the specified ordinal].
    /// </summary>
    /// <param name="ordinal">The ordinal.</param>
    /// <param name="displayName">Display name of the.</param>
    /// <returns></returns>
    private bool IsSourceOperationValid(int ordinal, string displayName)
    {
        // Finds the operation with this ordinal and display name in the flattened measurement
        // list; a null or empty sequence, or no match, gives false.
        bool flag = false;
        if (MeasurementSequenceDtos.Value != null)
        {
            if (MeasurementSequenceDtos.Value.Count > 0)
            {
                OperationDto? ops = HelperFunctions.GetFlattenedMeasurements(MeasurementSequenceDtos.Value)
                    .Find(op => op.Ordinal.Value == ordinal && op.DisplayName.Value == displayName);
                if (ops != null)
                {
                    // mmType is null when the attributes are not a MeasurementOperationDto.
                    MeasurementType? mmType = (ops.Attributes!.Value as MeasurementOperationDto)?.MeasurementType!.Value;
                    string? name = ops.DisplayName!.Value;
                    // Because && binds tighter than ||, the match is accepted when it is a SINGLE
                    // measurement or when IsDualFIMeasurement accepts its type. The name
                    // comparison always holds, since the operation was found by this display name.
                    if (displayName == name && mmType.HasValue && mmType == MeasurementType.SINGLE || HelperFunctions.IsDualFIMeasurement(mmType))
                    {
                        flag = true;
                    }
                }
            }
        }
        return flag;
    }

    /// <summary>
    /// Determines whether [is source calculation valid] [the specified ordinal].
    /// </summary>
    /// <param name="ordinal">The ordinal.</param>
    /// <param name="displayName">Display name of the.</param>
    /// <returns></returns>
    private bool IsSourceCalculationValid(int ordinal, string displayName)
    {
        // True at the first calculation whose display name and ordinal both match; false for a
        // null list or when nothing matches.
        bool flag = false;
        if (EvaluationSequenceDtos.Value != null)
        {
            foreach (var evalItem in EvaluationSequenceDtos.Value)
            {
                if (evalItem.DisplayName.Value == displayName)
                {
                    if (evalItem.Ordinal.Value == ordinal)
                    {
                        flag = true;
                        break;
                    }
                }
            }
        }
        return flag;
    }


    /// <summary>
    /// Determines whether this instance is valid.
    /// </summary>
    /// <param name="workFlowMode">The work flow mode.</param>
    /// <param name="protocolStep">The protocol step.</param>
    /// <returns>A bool.</returns>
    public bool IsValid(WorkFlowMode workFlowMode, ProtocolStep protocolStep)
    {
        // In ProtocolList mode the operations step works from the DTO list already set, not from
        // the JSON list.
        bool isProtocolList = workFlowMode == WorkFlowMode.ProtocolList && protocolStep == ProtocolStep.OPERATIONS;
        // The operation branch runs for OPERATIONS when the JSON list has items, or for
        // Run_Protocol and ProtocolList operations when the DTO list has items. Any other case,
        // including OPERATIONS with empty lists, falls to the later branches.
        if ((protocolStep == ProtocolStep.OPERATIONS) && (MeasurementSequence.Value?.Count > 0) ||
                 ((protocolStep == ProtocolStep.Run_Protocol || isProtocolList) && MeasurementSequenceDtos.Value?.Count > 0))
        {
            if (protocolStep == ProtocolStep.Run_Protocol)
            {
                // The whole-protocol result lasts only while STOP operations are passed over; the
                // first other operation replaces it.
                validationResult = new ProtocolValidator(workFlowMode, protocolStep).Validate(this);
            }

            // Only modes other than Run_Protocol and ProtocolList convert the JSON here; those two
            // rely on the DTO list already being filled.
            if (protocolStep != ProtocolStep.Run_Protocol && workFlowMode != WorkFlowMode.ProtocolList)
            {
                if (MeasurementSequence.Value != null)
                {
                    MeasurementSequenceDtos = OperationJsonMapper.JsonOperationListToDto(MeasurementSequence.Value);
                }
            }

            if (MeasurementSequenceDtos.Value?.Count > 0)
            {
                ValidatorFactory validatorFactory = new();

                // Despite its name, anyError stays true while every operation so far is valid. The
                // loop stops at the first invalid one, so validationResult describes only that
                // operation.
                var anyError = true;
                for (int i = 0; i < MeasurementSequenceDtos.Value.Count && anyError; i++)
                {
                    var item = MeasurementSequenceDtos.Value[i];
                    bool isParsed = Enum.TryParse<OperationType>(item.Type.Value.ToString(), true, out OperationType opType);
                    // STOP operations are not validated and keep whatever result came before them.
                    if (item.Type.Value != OperationType.STOP)
                    {
                        validationResult = new OperationValidator().Validate(item);
                    }

                    if (isParsed && workFlowMode == WorkFlowMode.ProtocolList && validationResult != null && validationResult.IsValid && item != null)
                    {
                        // In ProtocolList mode a kinetic operation must have at least one child
                        // operation.
                        if (opType == OperationType.WELL_KINETIC || opType == OperationType.PLATE_KINETIC)
                        {
                            if (item == null || item.Children.Value == null || item.Children.Value.Count == 0)
                            {
                                // Adding a failure makes the result invalid, which skips the
                                // attribute validation below and ends the loop.
                                validationResult?.Errors.Add(new ValidationFailure { ErrorMessage = "missing child in kinetic operations." });
                            }
                        }
                    }

                    if (validationResult != null && validationResult.IsValid && item != null)
                    {
                        if (item.Attributes.Value != null)
                        {
                            if (item.Type.Value != OperationType.STOP)
                            {
                                // The attribute validator for the operation's type replaces the
                                // general operation result.
                                IValidatorStrategy validatorStrategy = validatorFactory.GetValidator(item.Type.Value);
                                validationResult = validatorStrategy.Validate(item.Attributes.Value);
                            }
                        }
                    }

                    anyError = validationResult != null && validationResult.IsValid;
                }
            }
        }
        else if (protocolStep == ProtocolStep.CALCULATIONS)
        {
            if (workFlowMode != WorkFlowMode.ProtocolList)
            {
                if (EvaluationSequence.Value?.Count > 0)
                {
                    EvaluationSequenceDtos = CalculationJsonMapper.JsonCalculationListToDto(EvaluationSequence.Value!);
                }
            }

            if (EvaluationSequenceDtos.Value != null)
            {
                if (EvaluationSequenceDtos.Value.Count > 0)
                {
                    ValidatorFactory validatorFactory = new();
                    List<ValidationFailure> calculationFailures = new();
                    // Failures not already collected are added after each calculation. A
                    // calculation with no attributes leaves the previous result in place, and
                    // Except stops those same failures from being added twice.
                    foreach (var item in EvaluationSequenceDtos.Value)
                    {
                        ValidateCalculation(workFlowMode, validatorFactory, item);
                        if (validationResult != null)
                            calculationFailures.AddRange(validationResult.Errors.Except(calculationFailures).ToList());
                    }
                    // The combined list becomes the result only if some validator has run; a
                    // still-null result makes IsValid return false.
                    if (validationResult != null)
                        validationResult = new ValidationResult(calculationFailures);
                }
            }
        }
        else
        {
            // Each auto export is validated for the current mode, and the combined failures decide
            // the result at once. A null or empty export list falls through to the protocol
            // validator.
            if (protocolStep == ProtocolStep.AUTO_EXPORT)
            {
                if (AutoExports.Value != null)
                {
                    if (AutoExports.Value.Count > 0)
                    {
                        List<ValidationFailure> failures = new();
                        foreach (var item in AutoExports.Value)
                        {
                            var errors = new Validators.AutoExports.AutoExportValidator(workFlowMode).Validate(item);
                            failures.AddRange(errors.Errors);
                        }
                        validationResult = new ValidationResult(failures);
                        return validationResult != null && validationResult.IsValid;
                    }
                }
            }
            // Every other step, and an operations step with no items, is checked by the
            // whole-protocol validator.
            validationResult = new ProtocolValidator(workFlowMode, protocolStep).Validate(this);
        }
        // A null result counts as invalid.
        return validationResult != null && validationResult.IsValid;
    }

    /// <summary>
    /// Returns the validation result of the protocol.
    /// </summary>
    /// <returns>The validation result.</returns>
    public ValidationResult? ValidationResult()
    {
        // Holds the result left by the last IsValid call, or null before any validation.
        return validationResult;
    }

    /// <summary>
    /// Maps the properties of ProtocolDto to JSON.
    /// </summary>
    public void MapOperationsAndCalculationsToJson()
    {
        if (this != null)
        {
            // Converts only a present, non-null DTO list, so an absent list leaves the existing
            // JSON sequence untouched.
            if (MeasurementSequenceDtos.Value != null && MeasurementSequenceDtos.IsPresent)
            {
                MeasurementSequence = OperationJsonMapper.OperationDtoListToJson(MeasurementSequenceDtos.Value);
            }
        }

        if (this != null)
        {
            // The evaluation sequence follows the same rule: only a present, non-null DTO list
            // overwrites the JSON.
            if (EvaluationSequenceDtos.Value != null && EvaluationSequenceDtos.IsPresent)
            {
                EvaluationSequence = CalculationJsonMapper.CalculationDtoListToJson(EvaluationSequenceDtos.Value);
            }
        }
    }

    /// <summary>
    /// Maps the JSON values to the corresponding OperationAndCalculationDto objects.
    /// </summary>
    public void MapFromJsonToOperationsAndCalculationDto()
    {
        if (this != null)
        {
            // Converts only a present, non-null JSON list, so an absent one keeps the current
            // DTOs.
            if (this.MeasurementSequence.Value != null && this.MeasurementSequence.IsPresent)
            {
                MeasurementSequenceDtos = OperationJsonMapper.JsonOperationListToDto(this.MeasurementSequence.Value);
            }
        }

        if (this != null)
        {
            // A present, non-null JSON evaluation sequence rebuilds the calculation DTOs;
            // otherwise they are kept.
            if (EvaluationSequence.Value != null && EvaluationSequence.IsPresent)
            {
                EvaluationSequenceDtos = CalculationJsonMapper.JsonCalculationListToDto(EvaluationSequence.Value);
            }
        }
    }
}
