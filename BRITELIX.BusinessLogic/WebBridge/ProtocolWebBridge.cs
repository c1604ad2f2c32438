/*
 * Sits between callers working with protocol DTOs and the protocol and calculation repositories.
 * It checks input, stamps audit fields with the user id resolved once in the constructor, and
 * converts between DTOs and entities through ProtocolMapper and AutoMapper. Failures travel as
 * ErrorOr values, and methods return early when a repository or validation step reports an error.
 * GenerateProtocolVersion clones a protocol under a new Version guid with fresh ids for its plate
 * map, sample groups, operations, calculations and auto exports, and DuplicateProtocol,
 * FetchLatestVersion and ReConfigureCalculations each save such a clone. Listing pages also get a
 * list of optics strings per protocol, built by walking its measurement sequence.
 */
using AutoMapper;
using ErrorOr;
using BRITELIX.BusinessLogic.IWebBridge;
using BRITELIX.BusinessLogic.Mapper;
using BRITELIX.DatabaseService.IRepository;
using BRITELIX.Entities;
using BRITELIX.Entities.Common.Errors;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.Dtos.MeasurementSequence;
using BRITELIX.Entities.Dtos.Optics;
using BRITELIX.Entities.Dtos.Pagination;
using BRITELIX.Entities.Dtos.Resources;
using BRITELIX.Entities.EnumTypes;
using BRITELIX.Entities.Interfaces;


namespace BRITELIX.BusinessLogic.WebBridge
{
    public class ProtocolWebBridge : IProtocolWebBridge
    {
        private readonly IProtocolRepository _protocolRepository;
        private readonly ICalculationRepository _calculationRepository;
        private readonly IMapper _mapper;
        private readonly string? _loggedInUserId;
        private readonly IUserResolverService _userResolverService;
       
        public ProtocolWebBridge(IProtocolRepository protocolRepository, ICalculationRepository calculationRepository, IMapper mapper, IUserResolverService userService)
        {
            _protocolRepository = protocolRepository;
            _calculationRepository = calculationRepository;
            _mapper = mapper;
            _userResolverService = userService;
            // The user id is read once, here, so every call on this instance stamps the same user;
            // when the resolver returns null the stored id becomes an empty string.
            _loggedInUserId = _userResolverService.GetUserId() ?? string.Empty;
        }

        /// <summary>
        /// Creates a brand-new protocol. It is rejected when the plate type or plate map is absent,
        /// or when the string form of Name or PlateFormat is null or empty. The returned DTO is
        /// mapped from the entity the repository hands back, not from the input.
        /// </summary>
        public async Task<ErrorOr<ProtocolDto>> SaveProtocol(ProtocolDto protocolDto, CancellationToken cancellationToken)
        {
            if (protocolDto.PlateType.Value == null || protocolDto.PlateMap.Value == null)
            {
                return Errors.Common.Validation(ValidationErrorMessage.INVALID_DATA, ValidationErrorMessage.INVALID_DATA);
            }

            if (string.IsNullOrEmpty(protocolDto.Name.ToString()))
            {
                return Errors.Common.Validation(ValidationErrorMessage.PROTOCOL_NAME_CODE, ValidationErrorMessage.PROTOCOL_NAME);
            }

            if (string.IsNullOrEmpty(protocolDto.PlateFormat.ToString()))
            {
                return Errors.Common.Validation(ValidationErrorMessage.PROTOCOL_PLATE_FORMAT_CODE, ValidationErrorMessage.PROTOCOL_PLATE_FORMAT);
            }

            // Both guids are generated here, so any Id or Version the caller sent is discarded,
            // and the new protocol starts out as its own current version.
            protocolDto.Id = Guid.NewGuid();
            protocolDto.Version = Guid.NewGuid();
            protocolDto.IsCurrent = true;
            protocolDto.PlateMap.Value.CreatedBy = this._loggedInUserId;
            protocolDto.PlateMap.Value.LastModifiedBy = this._loggedInUserId;
            protocolDto.CreatedBy = this._loggedInUserId;
            protocolDto.LastModifiedBy = this._loggedInUserId;

            Protocol protocol = ProtocolMapper.MapFromDtoToEntity(_mapper, protocolDto);
            ErrorOr<Protocol> isProtocolSaved = await _protocolRepository.SaveProtocol(protocol, cancellationToken);

            if (isProtocolSaved.IsError)
            {
                return (ErrorOr<ProtocolDto>)isProtocolSaved.Errors;
            }

            return ProtocolMapper.MapFromEntityToDto(_mapper, isProtocolSaved.Value);
        }

        /// <summary>
        /// Applies a DTO onto the current stored version of the protocol, loaded for the given
        /// configuration step, and saves it through the repository for that same step.
        /// </summary>
        public async Task<ErrorOr<bool>> UpdateProtocol(Guid protocolId, ProtocolDto updateProtocol, ProtocolStep configurationStep, CancellationToken cancellationToken)
        {
            updateProtocol.LastModifiedBy = this._loggedInUserId;
            
            ErrorOr<Protocol> existingProtocol = await _protocolRepository.GetProtocol(protocolId, true, cancellationToken, configurationStep);
            if (existingProtocol.IsError)
            {
                return (ErrorOr<bool>)existingProtocol.Errors;
            }

            //// Whenever we are updating the plate format,
            //// we need to Reset the sample groups to default state.
            var isPlateFormat_Modified = existingProtocol.Value?.PlateMap != null
                                         && existingProtocol.Value?.PlateType != null
                                         && updateProtocol.PlateFormat.IsPresent 
                                         && updateProtocol.PlateFormat.Value != existingProtocol.Value.PlateFormat
                                         && updateProtocol.PlateType.IsPresent 
                                         && updateProtocol.PlateType.Value?.Guid.Value != existingProtocol.Value.PlateType.Guid;

            // The change check above must run before this mapping, because the mapping writes the
            // DTO's values onto existingProtocol.Value, after which the old PlateFormat and
            // PlateType could no longer be compared. A reset needs both values sent and both
            // different: a new plate format with the same plate type guid leaves the sample groups
            // alone.
            ProtocolMapper.MapFromDtoToEntity(this._mapper, updateProtocol, existingProtocol.Value);

            if (isPlateFormat_Modified && existingProtocol.Value?.PlateMap != null)
            {
                // The reset is awaited before UpdateProtocol, and an error here returns without
                // calling UpdateProtocol.
                var plateResetStatus = await _protocolRepository.ResetSampleGroups(existingProtocol.Value.PlateMap, cancellationToken);
             
                if (plateResetStatus.IsError)
                {
                    return (ErrorOr<bool>)plateResetStatus.Errors;
                }
            }

            ErrorOr<bool> updateProtocolStatus = await _protocolRepository.UpdateProtocol(existingProtocol.Value, configurationStep, cancellationToken);

            return updateProtocolStatus;
        }

        /// <summary>
        /// Passes isCurrent and the optional version straight to the repository with no
        /// configuration step, then maps the entity to a DTO.
        /// </summary>
        public async Task<ErrorOr<ProtocolDto>> GetProtocol(Guid protocolId, bool? isCurrent, CancellationToken cancellationToken, Guid? version = null)
        {
            var protocol = await _protocolRepository.GetProtocol(protocolId, isCurrent, cancellationToken, null, version);

            if (protocol.IsError)
            {
                return protocol.Errors;
            }

            return ProtocolMapper.MapFromEntityToDto(_mapper, protocol.Value);
        }

        /// <summary>
        /// Repository errors are returned unchanged; otherwise each protocol on the page becomes a
        /// listing item with its optics filled in by MapProtocolListEntities.
        /// </summary>
        public async Task<ErrorOr<PaginatedListDto<ProtocolListItemDto>>> GetAllProtocols(FetchListQuery filter, CancellationToken cancellationToken)
        {
            ErrorOr<PaginatedListDto<Protocol>> getAllProtocols = await _protocolRepository.GetAllProtocols(filter, cancellationToken);

            if (getAllProtocols.IsError)
            {
                return (ErrorOr<PaginatedListDto<ProtocolListItemDto>>)getAllProtocols.Errors;
            }

            return MapProtocolListEntities(getAllProtocols.Value);
        }

        public async Task<ErrorOr<bool>> DeleteProtocol(Guid protocolId, CancellationToken cancellationToken)
        {
            ErrorOr<bool> isProtocolDeleted = await _protocolRepository.DeleteProtocol(protocolId, cancellationToken);
            return isProtocolDeleted;
        }

        public async Task<ErrorOr<bool>> CheckProtocolNameExists(string protocolName, CancellationToken cancellationToken)
        {
            return await _protocolRepository.CheckProtocolNameExists(protocolName, cancellationToken);
        }

        /// <summary>
        /// Copies the current version of a protocol into a new protocol. GenerateProtocolVersion
        /// gives the clone a new Version and fresh child ids, and this method then also gives it a
        /// new Id, so it no longer shares identity with the source.
        /// </summary>
        public async Task<ErrorOr<ProtocolDto>> DuplicateProtocol(Guid protocolId, string protocolName, CancellationToken cancellationToken)
        {
            ErrorOr<Protocol> sourceProtocol = await _protocolRepository.GetProtocol(protocolId, true, cancellationToken);
            if (sourceProtocol.IsError)
            {
                return sourceProtocol.Errors;
            }

            ErrorOr<Protocol> versionedResult = GenerateProtocolVersion(sourceProtocol.Value);
            Protocol? clonedProtocol = versionedResult.Value;

            if (clonedProtocol != null)
            {
                clonedProtocol.Id = Guid.NewGuid();

                // A null, empty or whitespace name keeps the source's name, so the copy can carry
                // the same name as the original.
                clonedProtocol.Name = string.IsNullOrWhiteSpace(protocolName) ? clonedProtocol.Name : protocolName;
                // GenerateProtocolVersion marks clones not current, but the copy is made the
                // current version of its new Id, and it is never a factory preset, even when the
                // source was one.
                clonedProtocol.IsCurrent = true;
                clonedProtocol.IsFactoryPreset = false;

                ErrorOr<Protocol> isProtocolSaved = await _protocolRepository.SaveProtocol(clonedProtocol, cancellationToken);
                if (isProtocolSaved.IsError)
                {
                    return (ErrorOr<ProtocolDto>)isProtocolSaved.Errors;
                }

                return ProtocolMapper.MapFromEntityToDto(_mapper, isProtocolSaved.Value);
            }

            // Reached when no clone came back; the errors from GenerateProtocolVersion are passed
            // on.
            return (ErrorOr<ProtocolDto>)versionedResult.Errors;
        }
        /// <summary>
        /// Returns the version a user should continue working on. All stored versions are sorted
        /// newest LastModifiedAt first, and the newest one marked current is picked; if none is
        /// current, a NotFound error is returned.
        /// </summary>
        public async Task<ErrorOr<ProtocolDto>> FetchLatestVersion(Guid protocolId, CancellationToken cancellationToken)
        {
            ErrorOr<List<Protocol>> getAllVersions = await _protocolRepository.GetAllProtocolWithFullDetails(protocolId, null, null, cancellationToken);
            if (getAllVersions.IsError)
            {
                return (ErrorOr<ProtocolDto>)getAllVersions.Errors;
            }

            var allProtocols = getAllVersions.Value.OrderByDescending(x => x.LastModifiedAt).ToList();

            Protocol? currentProtocol = allProtocols.FirstOrDefault(p => p.IsCurrent);

            if (currentProtocol == null)
            {
                return Errors.Common.NotFound("CurrentProtocolNotFound", "No current protocol found.");
            }

            ErrorOr<ProtocolDto> protocolDtoResult = ProtocolMapper.MapFromEntityToDto(_mapper, currentProtocol);
            if (protocolDtoResult.IsError)
            {
                return (ErrorOr<ProtocolDto>)protocolDtoResult.Errors;
            }

            // A current version that passes validation for running is not handed out directly. The
            // newest other version is reused if it was modified at or after the current one;
            // otherwise a fresh non-current clone of the current version is saved and returned. A
            // current version that fails this check is returned as it is.
            if (protocolDtoResult.Value.IsValid(WorkFlowMode.RunProtocol, ProtocolStep.Run_Protocol))
            {
                // The list is already sorted newest first, so this is the most recently modified
                // version other than the current one. Example: current modified at time T and
                // another version at T plus five minutes returns that other version; if the other
                // was last modified before T, a new version is generated instead.
                Protocol? latestNonCompletedProtocol = allProtocols.Where(p => p != currentProtocol).FirstOrDefault();

                if (latestNonCompletedProtocol != null && latestNonCompletedProtocol.LastModifiedAt >= currentProtocol.LastModifiedAt)
                {
                    return ProtocolMapper.MapFromEntityToDto(_mapper, latestNonCompletedProtocol);
                }

                // The clone gets IsCurrent false and LastModifiedAt set to now, so the current
                // version stays untouched. Once saved, later calls find this clone as the newest
                // other version and return it through the check above.
                var versionedResult = GenerateProtocolVersion(currentProtocol);
                if (versionedResult.IsError)
                {
                    return versionedResult.Errors;
                }

                Protocol versionedProtocol = versionedResult.Value;
                ErrorOr<Protocol> isProtocolSaved = await _protocolRepository.SaveProtocol(versionedProtocol, cancellationToken);
                if (isProtocolSaved.IsError)
                {
                    return (ErrorOr<ProtocolDto>)isProtocolSaved.Errors;
                }

                return ProtocolMapper.MapFromEntityToDto(_mapper, isProtocolSaved.Value);
            }

            return protocolDtoResult;
        }

        /// <summary>
        /// Writes new ordinals for operations (measurement sequence) or calculations (evaluation
        /// sequence), one repository call per value, and then marks the protocol as modified when
        /// the result is true.
        /// </summary>
        public async Task<ErrorOr<bool>> UpdateSequenceOrdinals(Guid protocolId, OrdinalUpdateDto ordinalUpdateDto, CancellationToken cancellationToken)
        {
            ErrorOr<bool> isUpdated = false;

            // isUpdated is overwritten on each pass, so the value checked below is the result of
            // the last ordinal only. With an empty Values list it stays false and the protocol is
            // not marked modified.
            foreach (var ordinal in ordinalUpdateDto.Values)
            {
                switch (ordinalUpdateDto.Sequence)
                {
                    case Sequence.MEASUREMENT_SEQUENCE:
                        isUpdated = await _protocolRepository.UpdateSequenceOrdinals<Operation>(ordinal.ElementId, ordinal.Value, cancellationToken);
                        break;
                    case Sequence.EVALUATION_SEQUENCE:
                        isUpdated = await _protocolRepository.UpdateSequenceOrdinals<Calculation>(ordinal.ElementId, ordinal.Value, cancellationToken);
                        break;
                    // An unknown sequence yields false for that value, which leaves the protocol
                    // unmarked if it is the last value.
                    default:
                        isUpdated = ErrorOrFactory.From(false);
                        break;
                }
            }

            if (isUpdated.Value)
            {
                // The result is replaced by the outcome of marking the protocol modified, so an
                // error there is what the caller receives.
                isUpdated = await _protocolRepository.MarkProtocolAsModified(protocolId, null, true, cancellationToken);
            }

            return isUpdated;
        }

        /// <summary>
        /// Rows are grouped by Id, and an id is listed when it has more than one returned row or
        /// any factory preset row. Example: ids A (two rows), B (one preset row) and C (one
        /// ordinary row) give [A, B].
        /// </summary>
        public async Task<ErrorOr<List<Guid>>> GetUndeletableProtocols(List<Guid> protocolIds, CancellationToken cancellationToken)
        {
            ErrorOr<List<Protocol>> existingProtocols = await _protocolRepository.GetProtocols(protocolIds, cancellationToken);
            if (existingProtocols.IsError)
            {
                return (ErrorOr<List<Guid>>)existingProtocols.Errors;
            }

            return ErrorOrFactory.From(existingProtocols.Value
                                                            .GroupBy(p => p.Id)
                                                            .Where(g => g.Count() > 1 || g.Any(p => p.IsFactoryPreset))
                                                            .Select(g => g.Key).ToList());
        }

        /// <summary>
        /// Deletes only when every id has at most one returned row. If any id has two or more rows,
        /// false is returned and nothing is deleted. Factory presets are not checked here, unlike
        /// in GetUndeletableProtocols.
        /// </summary>
        public async Task<ErrorOr<bool>> DeleteProtocols(List<Guid> protocolIds, CancellationToken cancellationToken)
        {
            ErrorOr<List<Protocol>> existingProtocols = await _protocolRepository.GetProtocols(protocolIds, cancellationToken);
            if (existingProtocols.IsError)
            {
                return (ErrorOr<bool>)existingProtocols.Errors;
            }

            if (existingProtocols.Value.GroupBy(p => p.Id).Any(g => g.Count() > 1))
            {
                return (ErrorOr<bool>)false;
            }

            return await _protocolRepository.DeleteProtocols(protocolIds, cancellationToken);
        }

        public async Task<ErrorOr<List<string>>> GetMatchingProtocolNames(string protocolName, CancellationToken cancellationToken)
        {
            return await _protocolRepository.SearchProtocolNames(protocolName, cancellationToken);
        }

        /// <summary>
        /// Replaces the calculations of one protocol version. When screenCount is greater than 1,
        /// the version is cloned into a new version holding the new calculations, and the result
        /// carries true, the new Version guid and a map from old to new operation ids. Otherwise
        /// the calculations are replaced in place, and the result carries the combined success flag
        /// with a null version and a null map.
        /// </summary>
        public async Task<ErrorOr<(bool, Guid?, Dictionary<int, int>)>> ReConfigureCalculations(Guid protocolId, Guid protocolVersion, int screenCount, List<CalculationDto> calculations, CancellationToken cancellationToken)
        {
            // OfType<Calculation> drops null results of the mapper. Every remaining entity is
            // stamped with the given protocol id and version, one UTC timestamp for both created
            // and modified, and the logged-in user.
            var calculationEntities = calculations
                                    .Select(dto => CalculationMapper.MapFromDtoToEntity(this._mapper, dto))
                                    .OfType<Calculation>()
                                    .Select(entity =>
                                    {
                                        entity.ProtocolId = protocolId;
                                        entity.ProtocolVersion = protocolVersion;
                                        entity.CreatedAt = entity.LastModifiedAt = DateTime.UtcNow;
                                        entity.CreatedBy = entity.LastModifiedBy = this._loggedInUserId;
                                        return entity;
                                    })
                                    .ToList();

            (bool, Guid?, Dictionary<int, int>) result;

            if (screenCount > 1)
            {
                // The version is passed with isCurrent false; an error result and a null value
                // both return existingProtocol.Errors.
                var existingProtocol = await this._protocolRepository.GetProtocol(protocolId, false, cancellationToken, null, protocolVersion);
                if (existingProtocol.IsError || existingProtocol.Value is null)
                {
                    return existingProtocol.Errors;
                }

                // The operations are mapped into a separate list before GenerateProtocolVersion
                // runs, so their Ids still hold the source version's values when paired below with
                // the saved clone's Ids.
                var oldOperationList = this._mapper.Map<List<Operation>>(existingProtocol.Value.Operations);

                existingProtocol.Value.Calculations = calculationEntities;

                var versionedResult = GenerateProtocolVersion(existingProtocol.Value);
                if (versionedResult.IsError)
                {
                    return versionedResult.Errors;
                }

                var versionedProtocol = versionedResult.Value;

                // The entities were stamped with the old protocolVersion above; after cloning,
                // they are pointed at the new Version so they belong to the saved version.
                versionedProtocol.Calculations?.ForEach(calc => calc.ProtocolVersion = versionedProtocol.Version);

                var protocolUpdateStatus = await this._protocolRepository.SaveProtocol(versionedProtocol, cancellationToken);
                if (protocolUpdateStatus.IsError)
                {
                    return protocolUpdateStatus.Errors;
                }

                // The clone's operation Ids were reset, so the new values are known only from the
                // saved result; operations are paired by ordinal, display name and type.
                var idMapping = this.GenerateOperationIdMappings(oldOperationList, protocolUpdateStatus.Value.Operations);

                result = (!protocolUpdateStatus.IsError, versionedProtocol.Version, idMapping);
            }
            else
            {
                // In-place path: both calls run even if the first fails, and their two Values are
                // combined with AND.
                var updateResult = await this._calculationRepository.ReConfigureCalculations(protocolId, protocolVersion, calculationEntities, cancellationToken);
                var updateModifiedCode = await this._protocolRepository.MarkProtocolAsModified(protocolId, protocolVersion, false, cancellationToken);

                result = (updateResult.Value && updateModifiedCode.Value, null, null);
            }

            // Both paths end by marking the protocol modified with no version and the flag true;
            // the result of this call is not checked.
            await this._protocolRepository.MarkProtocolAsModified(protocolId, null, true, cancellationToken);

            return ErrorOrFactory.From(result);
        }

        #region Private Members

        /// <summary>
        /// Clones a protocol into a new, not yet saved version with a new Version guid, IsCurrent
        /// false and fresh audit stamps. Returns a Failure error when the source has no plate map
        /// in its ProtocolsPlateMaps list.
        /// </summary>
        private ErrorOr<Protocol> GenerateProtocolVersion(Protocol sourceProtocol)
        {
            //// Deep cloning the Protocol
            Protocol versionedProtocol = this._mapper.Map<Protocol>(sourceProtocol);

            versionedProtocol.Version = Guid.NewGuid();
            versionedProtocol.IsCurrent = false;
            versionedProtocol.CreatedAt = DateTime.UtcNow;
            versionedProtocol.CreatedBy = _loggedInUserId;
            versionedProtocol.LastModifiedAt = DateTime.UtcNow;
            versionedProtocol.LastModifiedBy = _loggedInUserId;

            // The plate map comes from the source's first ProtocolsPlateMaps entry, not from the
            // mapped clone. That same object is assigned to the clone and then changed in place
            // below, so the source's plate map object also carries the new ids.
            var plateMap = sourceProtocol.ProtocolsPlateMaps?.FirstOrDefault()?.PlateMap;

            if (plateMap == null)
            {
                return Errors.Common.Failure(ValidationErrorMessage.INVALID_DATA, ValidationErrorMessage.INVALID_DATA);
            }

            versionedProtocol.PlateMap = plateMap;

            plateMap.Id = Guid.NewGuid();

            // Each sample group gets a new Id, and every Map entry whose Value.Id held the old
            // group id is repointed to it, so entries keep their group. Example: a group with id G
            // and two entries referring to G ends with a new id H and both entries referring to H.
            plateMap.DefinedSampleGroups?.ForEach(sampleGroup =>
            {
                var oldId = sampleGroup.Id;
                sampleGroup.Id = Guid.NewGuid();

                foreach (var pm in plateMap.Map.Where(pm => pm.Value.Id == oldId))
                {
                    pm.Value.Id = sampleGroup.Id;
                }
            });

            // Operation Ids are integers reset to 0, so the clone no longer carries the source's
            // ids. Each child's ParentId is set after its parent's Id has already been zeroed, so
            // children get ParentId 0 as well.
            versionedProtocol.Operations?.ForEach(operation =>
            {
                operation.Id = 0;
                operation.Children?.ForEach(child =>
                {
                    child.Id = 0;
                    child.ParentId = operation.Id;
                });
            });

            // Calculations and auto exports use guid ids, which are regenerated for the clone.
            versionedProtocol.Calculations?.ForEach(calc => calc.Id = Guid.NewGuid());

            versionedProtocol.AutoExports?.ForEach(autoExport => autoExport.Id = Guid.NewGuid());

            return versionedProtocol;
        }

        /// <summary>
        /// Builds the listing page. Each protocol entity is mapped to a DTO, its Optics are filled
        /// from its measurement sequence when one is present, and the DTO is mapped to a listing
        /// item. When the source page has no resources, an empty page is returned with no metadata
        /// copied.
        /// </summary>
        private ErrorOr<PaginatedListDto<ProtocolListItemDto>> MapProtocolListEntities(PaginatedListDto<Protocol> paginatedProtocolList)
        {
            ErrorOr<PaginatedListDto<ProtocolListItemDto>> paginatedOutput = new PaginatedListDto<ProtocolListItemDto>();

            if (paginatedOutput.Value == null)
            {
                return Errors.Common.NotFound(ValidationErrorMessage.PROTOCOL_NOTFOUND_CODE, ValidationErrorMessage.PROTOCOL_NOTFOUND);
            }

            if (paginatedProtocolList.resources != null)
            {
                paginatedOutput.Value.resources = paginatedProtocolList
                                                              .resources
                                                              .Select(protocol =>
                                                              {
                                                                  var protocolDto = ProtocolMapper.MapFromEntityToDto(_mapper, protocol);
                                                                  if (protocolDto.Value?.MeasurementSequenceDtos.Value != null)
                                                                  {
                                                                      protocolDto.Value.Optics = this.GetOpticsFromMeasurementSequence(protocolDto.Value.MeasurementSequenceDtos.Value);
                                                                  }

                                                                  return ProtocolMapper.MapFromDtoToListingDto(_mapper, protocolDto.Value);
                                                              })
                                                              .ToList();

                paginatedOutput.Value.metaData = this._mapper.Map<PaginatedListMetaData>(paginatedProtocolList.metaData);
            }

            return paginatedOutput;
        }

        /// <summary>
        /// Walks a measurement sequence in order. Measurement operations add their optics, kinetic
        /// operations are descended into through their children, and any other operation, or one
        /// with no attributes, adds nothing. Duplicates are kept, so two reads at the same
        /// wavelength list it twice.
        /// </summary>
        private List<string> GetOpticsFromMeasurementSequence(List<OperationDto?> measurementsSequenceDto)
        {
            var optics = new List<string>();

            foreach (var operation in measurementsSequenceDto)
            {
                if (operation.Attributes.Value != null)
                {
                    if (operation.Attributes.Value is MeasurementOperationDto)
                    {
                        optics.AddRange(this.GetOpticsFromMeasurement(operation));
                    }
                    else if (operation.Attributes.Value is KineticDto)
                    {
                        if (operation.Children.Value?.Count > 0)
                        {
                            optics.AddRange(this.GetOpticsFromMeasurementSequence(operation.Children.Value));
                        }
                    }
                }
            }

            return optics;
        }

        /// <summary>
        /// Applies each selector to the filter module in the given order and keeps the non-null
        /// results as strings; a null module gives an empty list. Example: excitation 485 and no
        /// emission value give ["485"]. The doubles are formatted with the current culture.
        /// </summary>
        private IEnumerable<string> GetWavelengths(FilterModule? filter, params Func<FilterModule, double?>[] selectors)
        {
            var wavelengths = new List<string>();
            if (filter == null) return wavelengths;

            foreach (var selector in selectors)
            {
                var value = selector(filter);
                if (value != null)
                    wavelengths.Add(value.ToString());
            }

            return wavelengths;
        }

        /// <summary>
        /// Turns one measurement operation into optics strings according to its measurement type.
        /// Most types give central wavelengths of the filter module's channels, and scans also give
        /// a "min - max" range text. Without a measurement DTO or measurement type, the excitation
        /// and emission central wavelengths are used.
        /// </summary>
        private List<string> GetOpticsFromMeasurement(OperationDto? operation)
        {
            List<string> optics = new List<string>();

            var dto = operation.Attributes.Value as MeasurementOperationDto;

            var fluorescence = dto as FluorescenceIntensityDto;
            var absorbance = dto as AbsorbanceMonochromatorDto;
            FilterModule? filterModule = dto?.FilterModule.Value;

            if (dto != null && dto.MeasurementType.Value != null)
            {
                MeasurementType readType = dto.MeasurementType.Value.GetValueOrDefault();

                switch (readType)
                {
                    case MeasurementType.SINGLE:
                        optics.AddRange(GetWavelengths(filterModule,
                            f => f.Excitation.Value?.CentralWavelength.Value,
                            f => f.Emission.Value?.CentralWavelength.Value));
                        break;
                    case MeasurementType.EMISSION_SCAN:
                        // An emission scan lists the fluorescence emission range first, then the
                        // excitation wavelength. Example: range 500 to 600 with excitation 485
                        // gives ["500 - 600", "485"]. Only the minimum is checked, so a null
                        // maximum leaves the text after the dash empty.
                        if (fluorescence != null && fluorescence.MinimumEmissionSpectrum.Value != null)
                        {
                            var text = $"{fluorescence.MinimumEmissionSpectrum.Value} - {fluorescence.MaximumEmissionSpectrum.Value}";
                            optics.Add(text);
                        }

                        optics.AddRange(GetWavelengths(filterModule, f => f.Excitation.Value?.CentralWavelength.Value));

                        break;
                    case MeasurementType.EXCITATION_SCAN:
                        // An excitation scan prefers the absorbance range and falls back to the
                        // fluorescence excitation range, then appends the emission wavelength.
                        if (absorbance != null && absorbance.MinimumSpectrum.Value != null)
                        {
                            var text = $"{absorbance.MinimumSpectrum.Value} - {absorbance.MaximumSpectrum.Value}";
                            optics.Add(text);
                        }
                        else
                        {
                            if (fluorescence != null && fluorescence.MinimumExcitationSpectrum.Value != null)
                            {
                                var text = $"{fluorescence.MinimumExcitationSpectrum.Value} - {fluorescence.MaximumExcitationSpectrum.Value}";
                                optics.Add(text);
                            }
                        }

                        optics.AddRange(GetWavelengths(filterModule, f => f.Emission.Value?.CentralWavelength.Value));

                        break;
                    // Dual excitation lists both excitation wavelengths before emission; the dual
                    // emission cases below list both emission wavelengths before excitation.
                    case MeasurementType.DUAL_EXCITATION_SEQUENTIAL:
                    case MeasurementType.DUAL_EXCITATION_SIMULTANEOUS:
                        optics.AddRange(GetWavelengths(filterModule,
                            f => f.Excitation.Value?.CentralWavelength.Value,
                            f => f.Excitation2.Value?.CentralWavelength.Value,
                            f => f.Emission.Value?.CentralWavelength.Value));
                        break;
                    case MeasurementType.DUAL_EMISSION_SEQUENTIAL:
                    case MeasurementType.DUAL_EMISSION_SIMULTANEOUS:
                        optics.AddRange(GetWavelengths(filterModule,
                            f => f.Emission.Value?.CentralWavelength.Value,
                            f => f.Emission2.Value?.CentralWavelength.Value,
                            f => f.Excitation.Value?.CentralWavelength.Value));
                        break;
                    case MeasurementType.DUAL_ALL_SEQUENTIAL:
                    case MeasurementType.DUAL_ALL_SIMULTANEOUS:
                        optics.AddRange(GetWavelengths(filterModule,
                            f => f.Excitation.Value?.CentralWavelength.Value,
                            f => f.Excitation2.Value?.CentralWavelength.Value,
                            f => f.Emission.Value?.CentralWavelength.Value,
                            f => f.Emission2.Value?.CentralWavelength.Value));
                        break;

                    // Any type not listed falls back to excitation then emission, the same order
                    // as SINGLE.
                    default:
                        optics.AddRange(GetWavelengths(filterModule,
                            f => f.Excitation.Value?.CentralWavelength.Value,
                            f => f.Emission.Value?.CentralWavelength.Value));
                        break;
                }
            }
            else
            {
                optics.AddRange(GetWavelengths(filterModule,
                    f => f.Excitation.Value?.CentralWavelength.Value,
                    f => f.Emission.Value?.CentralWavelength.Value));
            }

            return optics;
        }
        
        /// <summary>
        /// Pairs each source operation Id with the Id of the first cloned operation that has the
        /// same Ordinal, DisplayName and Type, then recurses into both children lists so nested
        /// operations are paired too. Unmatched source operations are skipped along with their
        /// children, and a later pairing for the same source Id overwrites an earlier one. Example:
        /// source operation 12 matched to saved clone operation 57 adds 12 to 57.
        /// </summary>
        private Dictionary<int, int> GenerateOperationIdMappings(IEnumerable<Operation>? sourceOps, IEnumerable<Operation>? clonedOps)
        {
            var mappings = new Dictionary<int, int>();

            // A null list on either side, including an operation with no children, ends that
            // branch with no entries.
            if (sourceOps is null || clonedOps is null) return mappings;

            foreach (var sourceOp in sourceOps)
            {
                var matchingClonedOp = clonedOps.FirstOrDefault(c => c.Ordinal == sourceOp.Ordinal
                                                                    && c.DisplayName == sourceOp.DisplayName
                                                                    && c.Type == sourceOp.Type);

                if (matchingClonedOp != null)
                {
                    mappings[sourceOp.Id] = matchingClonedOp.Id;

                    // Recursively handle child operations
                    foreach (var childKvp in this.GenerateOperationIdMappings(sourceOp.Children, matchingClonedOp.Children))
                    {
                        mappings[childKvp.Key] = childKvp.Value;
                    }
                }
            }

            return mappings;
        }

        #endregion Private Members
    }
}
