/*
 * Request shapes for exporting. A single export pairs ExportOptions (type, format, layout,
 * delimiter) with an ExportContext that names one screen id. BatchExportRequestDto lists several
 * screen ids instead, and both carry optional InstrumentInfo and a time-zone string.
 */
using System;
using System.Collections.Generic;
using BRITELIX.Entities;

namespace BRITELIX.Entities.Dtos.Exports
{
    public class ExportRequestDto
    {
        /// <summary>
        /// Both members start as new objects, so a request that omits them still has non-null
        /// Options and Context.
        /// </summary>
        public ExportOptions Options { get; set; } = new ExportOptions();
        public ExportContext Context { get; set; } = new ExportContext();
    }
    
    public class ExportOptions
    {
        public EnumTypes.ExportType Type { get; set; }
        public EnumTypes.ExportFormat Format { get; set; }
        public EnumTypes.ExportLayoutType Layout { get; set; }
        public EnumTypes.Delimiter Delimiter { get; set; }
    }
    
    public class ExportContext
    {
        public int ScreenId { get; set; }
        /// <summary>
        /// String fields here default to empty instead of null.
        /// </summary>
        public string FileName { get; set; } = string.Empty;
        public InstrumentInfo? DeviceInfo {get; set;}
        public string TimeZone { get; set; } = string.Empty;
    }
    
    public class BatchExportRequestDto
    {
        public List<int> ScreenIds { get; set; } = new List<int>();
        public InstrumentInfo? DeviceInfo {get; set;}
        public string TimeZone { get; set; } = string.Empty;
    }

    public class InstrumentInfo
    {
        public string? InstrumentSerialNumber {get; set;}
        public string? SoftwareVersion {get; set;}
        public string? PyRunnerVersion {get; set;}
        public string? FirmwareVersion {get; set;}
    }
}
