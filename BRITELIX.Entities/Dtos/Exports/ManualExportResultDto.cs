/*
 * Reports whether a manual export ran, along with an optional export id and its content lines. The
 * content list starts empty.
 */
using System.Collections.Generic;

namespace BRITELIX.Entities.Dtos.Exports
{
    public class ManualExportResultDto
    {
        public bool IsExecuted {get; set;}

        public ExportData Data {get; set;} = new ExportData();
    }

    public class ExportData
    {
        public string? ExportId {get; set;}
        public List<string?> Content {get; set;} = new List<string?>();

    }
}
