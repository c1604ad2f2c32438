/*
 * Supports installation by pulling database dump files and migration-history files out of a zip
 * archive into an output folder, then checking that a dump exists for every configured database.
 * Both extract methods open the archive read-only, create the output folder, and copy matching
 * entries. Each target path goes through IsInsideFolder, and entries that resolve outside the
 * folder are skipped with a warning. CheckForExtractedDumpFiles takes the database names from
 * DatabasesConfig, asks DatabaseHelper for each backup file name, and sums the sizes through
 * FileHelper.GetFileSize.
 */
using BRITELIX.ControlService.Model;
using BRITELIX.ErrorLogger;
using BRITELIX.Utilities;
using System;
using System.IO;
using System.IO.Compression;

namespace BRITELIX.ControlService.Helpers
{
    public class InstallHelper
    {
        private static readonly ILoggingProvider _logger = LoggingProvider.Instance;
        /// <summary>
        /// Supplies DataBaseNames, the list that CheckForExtractedDumpFiles expects one dump file
        /// for.
        /// </summary>
        private readonly DatabasesConfig _dbConfig;
        /// <summary>
        /// Used here only to turn a database name into its backup file name.
        /// </summary>
        private readonly DatabaseHelper _databaseHelper;
        public InstallHelper(DatabasesConfig dbConfig, DatabaseHelper databaseHelper)
        {
            _dbConfig = dbConfig;
            _databaseHelper = databaseHelper;
        }

        /// <summary>
        /// Extract Db __EFMigrationsHistory file from zip file
        /// </summary>
        /// <param name="zipFilePath"></param>
        /// <param name="outputFilePath"></param>
        /// <returns></returns>
        public (bool, int) ExtractEFMigrationsHistoryFilesFromZip(string zipFilePath, string outputFilePath)
        {
            // Counts the files written. The count is returned on failure too, so callers see how
            // many were extracted before an error.
            var files = 0;
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(zipFilePath))
                {
                    // Ensure the output directory exists

                    Directory.CreateDirectory(outputFilePath);

                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // Check if the entry is a migrations history file
                        if (entry.FullName.EndsWith(BRITELIX.Utilities.MigrationsHelper.EFMigrationsHistory, StringComparison.OrdinalIgnoreCase))
                        {
                            // Extract the entry to the specified output directory
                            string extractedFilePath = Path.Combine(outputFilePath, entry.FullName);
                            // Entry names come from the archive and can hold '..' segments or a
                            // rooted path. This check keeps every write inside outputFilePath.
                            if (!IsInsideFolder(outputFilePath, extractedFilePath))
                            {
                                _logger.LogWithCallerDetails($"Skipped zip entry outside the output directory: {entry.FullName}", Serilog.Events.LogEventLevel.Warning);
                                continue;
                            }

                            // FileMode.Create overwrites any file of the same name already in the
                            // output folder.
                            using (Stream entryStream = entry.Open())
                            using (FileStream fileStream = new FileStream(extractedFilePath, FileMode.Create))
                            {
                                entryStream.CopyTo(fileStream);
                                files++;
                                _logger.LogWithCallerDetails($"Db {BRITELIX.Utilities.MigrationsHelper.EFMigrationsHistory} file extracted to: {extractedFilePath}", Serilog.Events.LogEventLevel.Information);
                            }
                        }
                    }
                }

                return (true, files);
            }
            catch (Exception e)
            {
                _logger.LogWithCallerDetails($"An error occurred while extracting {BRITELIX.Utilities.MigrationsHelper.EFMigrationsHistory} from .zip file : {e.Message}", Serilog.Events.LogEventLevel.Error);
                // Files written before the exception stay on disk.
                return (false, files);
            }
        }

        /// <summary>
        /// Extract Db .custom backup files from zip file
        /// </summary>
        /// <param name="zipFilePath"></param>
        /// <param name="outputFilePath"></param>
        /// <returns></returns>
        public bool ExtractDumpFilesFromZip(string zipFilePath, string outputFilePath)
        {
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(zipFilePath))
                {
                    // Ensure the output directory exists

                    Directory.CreateDirectory(outputFilePath);

                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // Check if the entry has a .custom extension
                        if (entry.FullName.EndsWith(".custom", StringComparison.OrdinalIgnoreCase))
                        {
                            // Extract the entry to the specified output directory
                            string extractedFilePath = Path.Combine(outputFilePath, entry.FullName);
                            // The same containment check as in the migrations extraction applies
                            // to .custom entries.
                            if (!IsInsideFolder(outputFilePath, extractedFilePath))
                            {
                                _logger.LogWithCallerDetails($"Skipped zip entry outside the output directory: {entry.FullName}", Serilog.Events.LogEventLevel.Warning);
                                continue;
                            }

                            using (Stream entryStream = entry.Open())
                            using (FileStream fileStream = new FileStream(extractedFilePath, FileMode.Create))
                            {
                                entryStream.CopyTo(fileStream);
                            }
                            _logger.LogWithCallerDetails($"Db backup file extracted to: {extractedFilePath}", Serilog.Events.LogEventLevel.Information);
                        }
                    }
                }

                // Zero matching entries still return true. This method does not check which dumps
                // were found.
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogWithCallerDetails($"An error occurred while extracting db backup files from .zip file : {ex.Message}", Serilog.Events.LogEventLevel.Error);
                return false;
            }
        }

        /// <summary>
        /// Resolves both paths to absolute form, collapsing '..', and requires the target to start
        /// with the base plus a trailing separator. For example, base /out and entry
        /// ../etc/x.custom resolve to /etc/x.custom and fail, and the separator keeps /out2/x from
        /// passing as inside /out. The comparison is ordinal, so case must match exactly.
        /// </summary>
        internal static bool IsInsideFolder(string baseFolder, string path)
        {
            var basePath = Path.GetFullPath(baseFolder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar))
                basePath += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.Ordinal);
        }

        /// <summary>
        /// Check files extracted from zip to install folder
        /// </summary>
        /// <param name="extractionPath"></param>
        /// <returns></returns>
        public (bool, long) CheckForExtractedDumpFiles(string extractionPath)
        {
            // With no configured databases there is nothing to check, and the result is success
            // with size 0.
            if (_dbConfig.DataBaseNames.Length == 0)
            {
                return (true, 0);
            }

            var files = 0;
            long totalSize = 0;
            foreach (var dbName in _dbConfig.DataBaseNames)
            {
                // Construct the full path to the backup file
                string dumpFilePath = Path.Combine(
                    extractionPath,
                    _databaseHelper.BackupFileNameFromDbName(dbName)
                );

                // Check if the file exists
                try
                {
                    // GetFileSize catches its own errors and returns false, so a missing or
                    // unreadable dump ends the loop at the else branch.
                    var (fileExists, fileSize) = FileHelper.GetFileSize(dumpFilePath);
                    if (fileExists)
                    {
                        files++;
                        totalSize += fileSize;
                    }
                    else
                    {
                        // Stops at the first missing dump and returns the bytes summed so far. For
                        // example, dumps of 10 and 20 bytes followed by a missing one give (false,
                        // 30).
                        return (false, totalSize);
                    }
                }
                catch (Exception ex)
                {
                    // This catch covers exceptions raised while building the path, such as from
                    // BackupFileNameFromDbName.
                    _logger.LogWithCallerDetails($"An error occurred while validating the database files : {ex.Message}", Serilog.Events.LogEventLevel.Error);
                    return (false, totalSize);
                }
            }

            // This is reached only after every name found its file, giving true with the total
            // size.
            return (files == _dbConfig.DataBaseNames.Length, totalSize);
        }
    }
}
