/*
 * Data shapes returned by the control API: disk mount usage, lock records, generic and coded
 * control responses, service report info and installed-software info.
 */
namespace BRITELIX.ControlService.Model;

public class DiskMount
{
    public required string fileSystem { get; set; }
    public required string mountedOn { get; set; }
    public long sizeInBytes { get; set; }
    public long usedSizeInBytes { get; set; }
    public required string usedSizePercent { get; set; }
    public long availableSizeInBytes { get; set; }
}

public class LockData
{
    public required string sessionId { get; set; }
    public int processId { get; set; }
    /// <summary>
    /// The two timestamps default to DateTime.MinValue until assigned, and tempDirs defaults to an
    /// empty array rather than null.
    /// </summary>
    public DateTime createDateTime { get; set; } = DateTime.MinValue;
    public DateTime updateDateTime { get; set; } = DateTime.MinValue;
    public string[] tempDirs { get; set; } = Array.Empty<string>();
}

public class ControlResponse
{
    public string sessionId { get; set; }
    public string status { get; set; }
    public string message { get; set; }
    public object data { get; set; }
}

public class GeneratedServiceReportInfo
{
    public string serviceReportName { get; set; }
    public string serviceReportDownloadFilename { get; set; }
}

public class CurrentSoftwareInfo
{
    public string installVersion { get; set; }
    public string installFilename { get; set; }
    public string installationDatetimeUtc { get; set; }
    public bool isUpgradeInProgress { get; set; }
}
public class GetCurrentBodhiAppsResponse
{
    public string sessionId { get; set; }
    public string status { get; set; }
    public string message { get; set; }
    public CurrentSoftwareInfo info { get; set; }
}


public class ControlResponseCode
{
    public string code { get; set; }
    public string description { get; set; }
}

public class ControlResponseWithCode : ControlResponse
{
    /// <summary>
    /// Hides the base data with a typed property. Code that assigns data through a ControlResponse
    /// reference sets the base property, which this property does not see.
    /// </summary>
    public new ControlResponseCode data { get; set; }
}
