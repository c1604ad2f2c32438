/*
 * Wraps a list of BulkExportData records. The list starts empty, so Data is never null on a new
 * instance.
 */
using System.Collections.Generic;
using BRITELIX.Entities;
using BRITELIX.Entities.Dtos.MeasurementSequence;

namespace BRITELIX.Entities.Dtos.Exports
{
    public class BulkExportResultDto
    {
        public List<BulkExportData> Data {get; set;} = new List<BulkExportData>();
    }
}
