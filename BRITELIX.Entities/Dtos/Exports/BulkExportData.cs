/*
 * Holds a bulk export's result: an executed flag, a file name, content strings and a file format,
 * with empty defaults.
 */
using BRITELIX.Entities;
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.Entities.Dtos.Exports;

public class BulkExportData
{
    public bool IsExecuted { get; set; } = false;
    public string FileName { get; set; } = string.Empty;
    public List<string> Content { get; set; } = new List<string>();
    public ExportFormat FileFormat { get; set; }
}
