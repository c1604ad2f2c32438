/*
 * Collects, for each configured database, the migration IDs compiled into its service's model
 * assembly, and checks free disk space before an install. A database name ending in "-idp" selects
 * the identity provider files; any other name selects the API files. AddMigrationsFromCode reads
 * the service executable, extracts it when it is a single-file bundle, loads the model assembly
 * into a collectible load context, stores the sorted IDs under the database name, then unloads the
 * context. The disk check adds margins from the zip size and from which install folders hold no
 * data yet.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using BRITELIX.ControlService.Model;
using BRITELIX.ErrorLogger;
using BRITELIX.Utilities;

using Serilog.Events;

using SingleFileExtractor.Core;


namespace BRITELIX.ControlService.Helpers;

public class SoftwareUpdatesHelper
{
    private static readonly LoggingProvider _logger = LoggingProvider.Instance;

    private readonly DatabasesConfig _dbConfig;

    public SoftwareUpdatesHelper(
        DatabasesConfig dbConfig
        )
    {
        _dbConfig = dbConfig;
    }

    public string BuildServiceExePathForDb(
        string workingDir,
        string dbName
        )
    {
        return
            Path.Combine(
                workingDir,
                "apps",
                dbName.EndsWith("-idp")
                ? "bodhi-dotnet/auth/BRITELIX.SimpleIdentityProviderHost"
                : "bodhi-dotnet/api/BRITELIX.API"
                );
    }

    /// <summary>
    /// Follows the same "-idp" rule as BuildServiceExePathForDb, so the model assembly is looked up
    /// in the folder the executable may have been extracted into.
    /// </summary>
    public string BuildServiceDBModelAssemblyPathForDb(
        string workingDir,
        string dbName
        )
    {
        return
            Path.Combine(
                workingDir,
                "apps",
                dbName.EndsWith("-idp")
                ? "bodhi-dotnet/auth/BRITELIX.SimpleIdentityProvider.dll"
                : "bodhi-dotnet/api/BRITELIX.Entities.dll"
                );
    }

    public async Task AddMigrationsFromCode(
        string workingDir,
        string dbName,
        IDictionary<string, IEnumerable<string>> servicesCodeMigrationHistory
        )
    {
        // Declared outside the try so the finally block can unload it; if anything fails before
        // the context is created it is still null, which the null-conditional call in finally
        // handles.
        AssemblyLoadContext alc = null!;

        try
        {

            var serviceExePath = BuildServiceExePathForDb(workingDir, dbName);
            var serviceFolder = Path.GetDirectoryName(serviceExePath);

            var isSingleFile = false;
            using (var reader = new ExecutableReader(serviceExePath))
            {
                isSingleFile = reader.IsSingleFile;

                // If it's a single file app, we will extract the assembly
                if (isSingleFile)
                {
                    // Extraction writes the bundled DLLs beside the executable, so the model
                    // assembly and its dependencies exist as files for the load below.
                    await reader.ExtractToDirectoryAsync(serviceFolder);
                }
            }


            var serviceDBModelAssemblyPath = BuildServiceDBModelAssemblyPathForDb(workingDir, dbName);


            // Extracted bundles get the custom context, which resolves dependencies from the
            // service folder; the plain context has no Load override and leaves resolution to the
            // default context. Both are collectible so they can be unloaded afterwards.
            alc = isSingleFile ? new CustomAssemblyLoadContext(serviceFolder) : new AssemblyLoadContext("MigrationContext", isCollectible: true);
            var assembly = alc.LoadFromAssemblyPath(serviceDBModelAssemblyPath);

            System.Collections.Generic.List<string> migrationIdsFromAssembly = new();
            // GetTypes throws if a type's dependency cannot be resolved; the catch then logs, and
            // no entry is written for this database.
            foreach (Type type in assembly.GetTypes())
            {
                // Regex pattern "type name is Migration followed by 1 to 4 digits"
                if (Regex.IsMatch(type.Name, "^Migration\\d{1,4}$"))
                {
                    // Matching the attribute by type name means this code needs no reference to
                    // the assembly that defines it.
                    var migrationAttributeData = type.CustomAttributes.FirstOrDefault(attr => attr.AttributeType.Name == "MigrationAttribute");
                    if (migrationAttributeData != null)
                    {
                        // A missing constructor argument yields a default value whose Value is
                        // null, so the type is skipped.
                        var migrationIdArgument = migrationAttributeData.ConstructorArguments.FirstOrDefault();
                        var migrationIdStr = migrationIdArgument.Value?.ToString();
                        if (!string.IsNullOrEmpty(migrationIdStr))
                        {
                            migrationIdsFromAssembly.Add(migrationIdStr);
                        }
                    }
                }
            }

            migrationIdsFromAssembly = migrationIdsFromAssembly.Select(id => id.Trim()).Where(id => !string.IsNullOrWhiteSpace(id)).ToList();
            // Ordinal order does not depend on culture: "202301_A" sorts before "202301_b" because
            // uppercase letters have lower codes.
            migrationIdsFromAssembly.Sort(StringComparer.Ordinal);

            // Replaces any earlier list for this database.
            servicesCodeMigrationHistory[dbName] = migrationIdsFromAssembly;
        }
        catch (Exception ex)
        {
            _logger.LogWithCallerDetails($"A try-catch error occurred while getting migrations from assembly for {dbName} : {ex.Message}", LogEventLevel.Error);
        }
        finally
        {
            // Unload only starts releasing the context; the forced collection and finalizer wait
            // let its assemblies actually be freed before the next database loads.
            alc?.Unload();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }

    public async Task AddMigrationsFromCode(
        string workingDir,
        IDictionary<string, IEnumerable<string>> servicesCodeMigrationHistory
        )
    {
        // Databases are handled one after another, so only one load context is live at a time.
        foreach (var dbName in _dbConfig.DataBaseNames)
        {
            await AddMigrationsFromCode(workingDir, dbName, servicesCodeMigrationHistory);
        }
    }

    public (bool possible, ControlResponse controlResponse) CheckZipFileForMinDiskSpaceForInstall(
        long zipFileSizeInBytes
        )
    {
        var mounts = FileHelper.GetMountsInfo();
        // The first mount reported is taken as the one in use; a null or empty list gives a free
        // space of 0.
        var ownMount = mounts?.FirstOrDefault();
        var ownMountFreeSpace = ownMount?.availableSizeInBytes ?? 0;
        // Zero is treated as unknown, so the check passes instead of blocking the install.
        if (ownMountFreeSpace == 0)
        {
            _logger.LogWithCallerDetails("Failed to get the available disk free space?, continue and hope for the best.", LogEventLevel.Error);
            return (
                possible : true,
                controlResponse: new ControlResponse{ status = "success", message = $"Failed to get the available disk free space?, continue and hope for the best." }
            );
        }
        _logger.LogWithCallerDetails($"Total free disk size is {ownMountFreeSpace} bytes");

        // 500 × 1024 × 1024 = 524,288,000 bytes of baseline.
        long minimumFreeDiskSizeInBytes = 500 * 1024 * 1024; // extration + download + database backups backup + safety margin

        var requiredDiskSpaceInBytes = minimumFreeDiskSizeInBytes;

        // extraction
        requiredDiskSpaceInBytes += (long)(zipFileSizeInBytes * 1.5);

        if (requiredDiskSpaceInBytes > ownMountFreeSpace)
        {
            _logger.LogWithCallerDetails("Not enough disk space to unzip the uploaded file.", LogEventLevel.Error);
            return (
                possible : false,
                controlResponse: new ControlResponseWithCode{ status = "error", message = $"Not enough disk space to unzip the uploaded file.", data = new ControlResponseCode{ code = "not_enough_disk_space_for_install_unzip", description = "Not enough disk space to unzip the uploaded file." } }
            );
        }

        // previous -previous
        new System.Collections.Generic.List<string> { "/bodhi/run/previous" }.ForEach((folder) => {
            var (success, folderSize) = FileHelper.GetFolderSize(folder);
            if (!success || folderSize == 0)
            {
                requiredDiskSpaceInBytes += (long)(zipFileSizeInBytes * 1.5);
            }
        });

        // current-previous
        new System.Collections.Generic.List<string> { "/bodhi/installs/current", "/bodhi/installs/previous" }.ForEach((folder) => {
            var (success, folderSize) = FileHelper.GetFolderSize(folder);
            if (!success || folderSize == 0)
            {
                requiredDiskSpaceInBytes += (long)(zipFileSizeInBytes * 1.0);
            }
        });

        // The second comparison uses the same free space, now against extraction plus the saved
        // applications.
        if (requiredDiskSpaceInBytes > ownMountFreeSpace)
        {
            _logger.LogWithCallerDetails("Not enough disk space to save the applications.", LogEventLevel.Error);
            return (
                possible : false,
                controlResponse: new ControlResponseWithCode{ status = "error", message = $"Not enough disk space to save the applications.", data = new ControlResponseCode{ code = "not_enough_disk_space_for_apps_save", description = "Not enough disk space to save the applications." } }
            );
        }

        _logger.LogWithCallerDetails($"Minimun free disk space check constraint was passed.");
        return (
            possible : true,
            controlResponse: new ControlResponse{ status = "success", message = $"Minimun free disk space check constraint was passed.", data = ownMount }
        );
    }

    /// <summary>
    /// Resolves each dependency as "&lt;name&gt;.dll" in the given folder; returning null lets the
    /// runtime fall back to the default context.
    /// </summary>
    public class CustomAssemblyLoadContext : AssemblyLoadContext
    {
        private readonly string _directoryPath;

        public CustomAssemblyLoadContext(string directoryPath)
            : base("MigrationContext", isCollectible: true)
        {
            _directoryPath = directoryPath;
        }

        protected override Assembly Load(AssemblyName assemblyName)
        {
            // Construct the path to the assembly based on its name
            string assemblyPath = System.IO.Path.Combine(_directoryPath, $"{assemblyName.Name}.dll");

            // Check if the assembly exists, then load it
            if (System.IO.File.Exists(assemblyPath))
            {
                return LoadFromAssemblyPath(assemblyPath);
            }

            return null!;
        }
    }
}
