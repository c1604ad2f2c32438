/*
 * Wraps file-system work for the control service so that callers get a success flag plus a
 * ControlResponse with status, message and code, instead of handling most exceptions themselves.
 * The write, read, enumerate and delete methods log caught exceptions through the shared logger
 * and turn them into error responses with a code. The size helpers return a flag with a byte count
 * instead of a response. CopyDirectory has no catch, so its exceptions reach the caller.
 * GetMountsInfo runs df through RunCmd under a fresh session id, removes that session's directory,
 * and parses the text output into DiskMount records.
 */
using BRITELIX.ControlService.Control;
using BRITELIX.ControlService.Model;
using BRITELIX.ErrorLogger;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace BRITELIX.ControlService.Helpers
{
    public static class FileHelper
    {
        /// <summary>
        /// A single logger is shared by all methods, and each catch block logs the exception
        /// message with caller details before it returns.
        /// </summary>
        private static readonly ILoggingProvider _logger = LoggingProvider.Instance;

        /// <summary>
        /// Writes to file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="fileContent">Could be string or byte[] Content.</param>
        /// <returns>(bool, ControlResponse).</returns>
        public static async Task<(bool, ControlResponse)> WriteToFile(string filePath, object fileContent)
        {
            // Validation failures return false with code invalid_parameter before anything touches
            // the disk.
            if (string.IsNullOrEmpty(filePath))
                return (false, new ControlResponseWithCode() { status = "error", message = "Error: invalid 'filePath' parameter", data = new ControlResponseCode { code = "invalid_parameter", description = "Error: invalid 'filePath' parameter" } });

            if (fileContent == null)
                return (false, new ControlResponseWithCode() { status = "error", message = "Error: invalid 'fileContent' parameter", data = new ControlResponseCode { code = "invalid_parameter", description = "Error: invalid 'fileContent' parameter" } });

            // A bare file name such as "data.txt" has an empty directory part and is rejected.
            // "/var/app/data.txt" yields "/var/app".
            var parentDir = Path.GetDirectoryName(filePath);
            if (string.IsNullOrEmpty(parentDir))
                return (false, new ControlResponseWithCode() { status = "error", message = "Error: invalid 'parentDir' parameter", data = new ControlResponseCode { code = "invalid_parameter", description = "Error: invalid 'parentDir' parameter" } });

            // This creates every missing folder up to parentDir and does nothing if the folder
            // already exists. It runs before the try, so an exception here reaches the caller
            // instead of becoming a false result.
            _ = Directory.CreateDirectory(parentDir);

            try
            {
                // The length is used only to choose the empty-file branch and for the log line. A
                // string is measured in characters and a byte array in bytes.
                int? fileContentLength = 0;
                if (fileContent is string)
                {
                    fileContentLength = (fileContent as string)?.Length;
                }
                else if (fileContent is byte[])
                {
                    fileContentLength = (fileContent as byte[])?.Length;
                }
                else
                {
                    // Any type other than string or byte[] is logged and thrown. The catch below
                    // turns it into a false result with code internal_server_error.
                    _logger.LogWithCallerDetails($"Unsupported fileContent type={fileContent.GetType()}", Serilog.Events.LogEventLevel.Error);
                    throw new Exception($"unsupported fileContent type={fileContent.GetType()}");
                }

                if (fileContent == null || fileContentLength == 0)
                {
                    // Zero-length content, such as "" or new byte[0], still produces a file.
                    // FileMode.Create creates it or truncates an existing file to zero bytes, and
                    // Close releases the handle at once.
                    File.Open(filePath, FileMode.Create).Close();
                }
                else
                {
                    if (fileContent is string)
                    {
                        // This replaces any existing file, and the text is written as UTF-8
                        // without a byte order mark by default.
                        await File.WriteAllTextAsync(filePath, (string)fileContent);
                    }
                    else if (fileContent is byte[])
                    {
                        await File.WriteAllBytesAsync(filePath, (byte[])fileContent);
                    }
                }

                //check if file is created
                if (File.Exists(filePath))
                {
                    _logger.LogWithCallerDetails($"Success on write file content to {filePath}, {fileContentLength} Length", Serilog.Events.LogEventLevel.Information);
                    return (
                        true,
                        new ControlResponseWithCode() { status = "success", message = "Succeeded to write file", data = new ControlResponseCode { code = "file_written", description = "Succeeded to write file" } }
                    );
                }
                else
                {
                    // This branch also returns true as the first item. Only status "error" and
                    // code failed_to_write_file set it apart from the success branch, so callers
                    // must read the response.
                    _logger.LogWithCallerDetails($"Failed write file content to {filePath}, {fileContentLength} Length", Serilog.Events.LogEventLevel.Error);
                    return (
                        true,
                        new ControlResponseWithCode() { status = "error", message = "Failed to write file", data = new ControlResponseCode { code = "failed_to_write_file", description = "Failed to write file" } }
                    );
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the writes, or from the unsupported-type throw, end here with
                // false and internal_server_error. The exception text is logged but not returned.
                _logger.LogWithCallerDetails($"Error on write file content to {filePath}, with try-catch error={ex.Message}", Serilog.Events.LogEventLevel.Error);
                return (
                    false,
                    new ControlResponseWithCode() { status = "error", message = "Failed to write file", data = new ControlResponseCode { code = "internal_server_error", description = "Internal Server Error" } }
                );
            }
        }
        /// <summary>
        /// Reads from file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        public static async Task<(bool, ControlResponse)> ReadFromFile(string filePath)
        {
            try
            {
                // File.Exists returns false for a null, empty or inaccessible path, so those cases
                // get the file-not-found response rather than an exception.
                if (File.Exists(filePath))
                {
                    // The whole file is read as text into data, so a large file is held in memory
                    // in full.
                    return (
                         true,
                         new ControlResponse() { status = "success", message = "Succeeded to read file", data = await File.ReadAllTextAsync(filePath) }
                     );
                }

                return (
                    false,
                    new ControlResponseWithCode() { status = "error", message = "Failed to read file", data = new ControlResponseCode { code = "failed_to_read_file", description = "File not found" } }
                );
            }
            catch (Exception ex)
            {
                // Unlike WriteToFile, the response message here includes the exception text.
                _logger.LogWithCallerDetails($"Error on read file content to {filePath}, with try-catch error={ex.Message}", Serilog.Events.LogEventLevel.Error);
                return (
                    false,
                    new ControlResponseWithCode() { status = "error", message = "Failed to read file with try-catch error=" + ex.Message, data = new ControlResponseCode { code = "internal_server_error", description = "Internal Server Error" } }
                );
            }
        }
        /// <summary>
        /// Enumerates all files in folder.
        /// </summary>
        /// <param name="folderPath">The folder path.</param>
        /// <param name="searchPattern">The search pattern.</param>
        /// <returns></returns>
        public static (bool, ControlResponse) EnumerateAllFilesInFolder(string folderPath, string searchPattern)
        {
            try
            {
                if (Directory.Exists(folderPath))
                {
                    // EnumerateFiles is lazy and searches only the top folder. File names are
                    // produced when the caller iterates data, so errors met during that iteration
                    // are raised at the caller, not caught here.
                    return (true,
                        new ControlResponse() { status = "success", message = "Succeeded to enumerate all files in a directory", data = Directory.EnumerateFiles(folderPath, searchPattern) }
                    );
                }

                // A missing folder returns false with directory_not_found.
                return (
                    false,
                    new ControlResponseWithCode() { status = "error", message = "Directory not found", data = new ControlResponseCode { code = "directory_not_found", description = "Directory not found" } }
                );
            }
            catch (Exception ex)
            {
                _logger.LogWithCallerDetails($"Error on enumerate files in {folderPath}, with try-catch error={ex.Message}", Serilog.Events.LogEventLevel.Error);
                return (
                    false,
                    new ControlResponseWithCode() { status = "error", message = "Failed to enuymerate files with try-catch error=" + ex.Message, data = new ControlResponseCode { code = "internal_server_error", description = "Internal Server Error" } }
                );
            }
        }
        /// <summary>
        /// Deletes the file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        public static (bool, ControlResponse) DeleteFile(string filePath)
        {
            // An empty or null path is refused with file_path_not_defined before any disk access.
            if (String.IsNullOrEmpty(filePath))
                return (
                   false,
                   new ControlResponseWithCode() { status = "error", message = "Error: File path not defined", data = new ControlResponseCode { code = "file_path_not_defined", description = "Error: File path not defined" } }
               );

            try
            {
                // A missing file counts as a failure (file_not_found), not as already deleted.
                if (!File.Exists(filePath))
                {
                    return (
                        false,
                        new ControlResponseWithCode() { status = "error", message = "File not found", data = new ControlResponseCode { code = "file_not_found", description = "File not found" } }
                    );
                }

                File.Delete(filePath);
            }
            catch (Exception ex)
            {
                _logger.LogWithCallerDetails($"Error on delete file {filePath}, with try-catch error={ex.Message}", Serilog.Events.LogEventLevel.Error);
                return (
                    false,
                    new ControlResponseWithCode() { status = "error", message = "Failed to delete file", data = new ControlResponseCode { code = "internal_server_error", description = "Internal Server Error" } }
                );
            }

            // Existence is checked again after the delete to confirm the file is gone. A file
            // still present gives failed_to_delete_file; otherwise the result is file_deleted.
            if (File.Exists(filePath))
            {
                return (
                    false,
                    new ControlResponseWithCode() { status = "error", message = "Failed to delete file", data = new ControlResponseCode { code = "failed_to_delete_file", description = "Failed to delete file" } }
                );
            }
            else
            {
                return (
                    true,
                    new ControlResponseWithCode() { status = "success", message = "Succeeded to delete file", data = new ControlResponseCode { code = "file_deleted", description = "Succeeded to delete file" } }
                );
            }
        }


        /// <summary>
        /// Get file size.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        public static (bool, long) GetFileSize(string filePath)
        {
            // Every failure (empty path, missing file, exception) yields (false, 0). The flag, not
            // the size, is what tells an empty file, which gives (true, 0), apart from a missing
            // one.
            if (String.IsNullOrEmpty(filePath))
                return (false, 0);

            try
            {
                if (!File.Exists(filePath))
                {
                    return (false, 0);
                }

                var fileInfo = new FileInfo(filePath);
                // The length is in bytes as reported by FileInfo.
                return (true, fileInfo.Length);
            }
            catch (Exception ex)
            {
                _logger.LogWithCallerDetails($"Error on get file size {filePath}, with try-catch error={ex.Message}", Serilog.Events.LogEventLevel.Error);
                return (false, 0);
            }
        }
        /// <summary>
        /// Get folder size.
        /// </summary>
        /// <param name="folderPath">The folder path.</param>
        /// <returns></returns>
        public static (bool, long) GetFolderSize(string folderPath)
        {
            // As in GetFileSize, every failure yields (false, 0), while an existing empty folder
            // tree gives (true, 0).
            if (String.IsNullOrEmpty(folderPath))
                return (false, 0);

            try
            {
                if (!Directory.Exists(folderPath))
                {
                    return (false, 0);
                }

                long totalSize = 0;
                // The "*.*" pattern with AllDirectories visits every file in the whole tree. For
                // example, a.bin of 100 bytes at the top and b.bin of 250 bytes in a subfolder
                // give a total of 350.
                foreach (var file in Directory.EnumerateFiles(folderPath, "*.*", SearchOption.AllDirectories))
                {
                    var fileInfo = new FileInfo(file);
                    totalSize += fileInfo.Length;
                }

                return (true, totalSize);
            }
            catch (Exception ex)
            {
                // Any error during the walk, such as an unreadable subfolder, discards the partial
                // sum and returns (false, 0).
                _logger.LogWithCallerDetails($"Error on get folder size {folderPath}, with try-catch error={ex.Message}", Serilog.Events.LogEventLevel.Error);
                return (false, 0);
            }
        }
        /// <summary>
        /// Deletes the directory.
        /// </summary>
        /// <param name="dirPath">The dir path.</param>
        /// <returns></returns>
        public static (bool, ControlResponse) DeleteDirectory(string dirPath)
        {
            // An empty or null path is refused with directory_path_not_defined before any disk
            // access.
            if (String.IsNullOrEmpty(dirPath))
                return (
                   false,
                   new ControlResponseWithCode() { status = "error", message = "Error: Directory path not defined", data = new ControlResponseCode { code = "directory_path_not_defined", description = "Error: Directory path not defined" } }
               );

            try
            {
                // A missing folder fails with code not_found.
                if (!Directory.Exists(dirPath))
                {
                    return (
                        false,
                        new ControlResponseWithCode() { status = "error", message = "Directory not found", data = new ControlResponseCode { code = "not_found", description = "Directory not found" } }
                    );
                }

                // Passing true makes the delete recursive, removing all files and subfolders with
                // the directory.
                Directory.Delete(dirPath, true);
            }
            catch (Exception ex)
            {
                _logger.LogWithCallerDetails($"Error on delete directory {dirPath}, with try-catch error={ex.Message}", Serilog.Events.LogEventLevel.Error);
                return (
                    false,
                    new ControlResponseWithCode() { status = "error", message = "Failed to delete directory", data = new ControlResponseCode { code = "internal_server_error", description = "Internal Server Error" } }
                );
            }

            // This re-check confirms removal. A folder still present gives
            // failed_to_delete_directory; otherwise the result is directory_deleted.
            if (Directory.Exists(dirPath))
            {

                return (
                    false,
                    new ControlResponseWithCode() { status = "error", message = "Failed to delete directory", data = new ControlResponseCode { code = "failed_to_delete_directory", description = "Failed to delete directory" } }
                );
            }
            else
            {
                return (
                    true,
                    new ControlResponseWithCode() { status = "success", message = "Succeeded to delete directory", data = new ControlResponseCode { code = "directory_deleted", description = "Succeeded to delete directory" } }
                );
            }
        }
        /// <summary>
        /// Copies the directory.
        /// </summary>
        /// <param name="sourceDir">The source dir.</param>
        /// <param name="destinationDir">The destination dir.</param>
        public static void CopyDirectory(string sourceDir, string destinationDir)
        {
            // Create the destination directory
            Directory.CreateDirectory(destinationDir);

            // Get the files in the source directory and copy them to the destination directory
            foreach (string file in Directory.GetFiles(sourceDir))
            {
                // Only the file name is kept, so each copy lands directly under destinationDir.
                // Files already there that do not exist in sourceDir are left untouched.
                string fileName = Path.GetFileName(file);
                string destFile = Path.Combine(destinationDir, fileName);
                File.Copy(file, destFile, true); // overwrite the file if it already exists
            }

            // Recursively copy subdirectories
            foreach (string subDir in Directory.GetDirectories(sourceDir))
            {
                // Each subfolder recurses into a child of destinationDir with the same name, so
                // the tree is mirrored depth-first. There is no catch, so the first failing copy
                // throws to the caller and leaves the copy partly done.
                string dirName = Path.GetFileName(subDir);
                string destSubDir = Path.Combine(destinationDir, dirName);
                CopyDirectory(subDir, destSubDir);
            }
        }

        /// <summary>
        /// Gets the mounts info.
        /// </summary>
        /// <param name="mountedOn">The mounted on.</param>
        /// <returns></returns>
        public static DiskMount[] GetMountsInfo(string[] mountedOn = null)
        {
            // Every failure, including an unparsable number in the output, yields an empty array
            // rather than an exception.
            try
            {
                if (mountedOn == null)
                {
                    // With no argument, only the root mount is queried.
                    mountedOn = ["/"];
                }

                // Only non-null entries made entirely of word characters, '.', '/' and '-' reach
                // the command line, and others are dropped silently. If every entry is dropped,
                // the string is empty and df runs with no operand, which lists every mounted
                // filesystem.
                var commaDelineatedMounts = string.Join(" ", mountedOn.Where(mount => mount != null && Regex.IsMatch(mount, @"^[\w./-]+$")));

                var sessionId = App.GenerateSessionId;

                // Run the df command to get mounted filesystems
                var cmd = $"df -B1 {commaDelineatedMounts}";
                // The -B1 option makes df report sizes in one-byte blocks, so the numbers parse
                // straight into byte counts. The session id ties this run to a session directory.
                var (cmdSuccess, output) = BRITELIX.ControlService.Control.RunCmd.Execute(sessionId, null, cmd);

                // The session directory is removed before the result is checked, so cleanup
                // happens whether or not the command succeeded. The result of the delete is
                // ignored.
                _ = Session.DeleteSessionDir(sessionId);

                if (cmdSuccess && output.status == "success" && output.data != null)
                {
                    // The data must be a string. Any other type becomes null here and falls
                    // through to the empty array.
                    var outputStr = output.data as string;

                    if (!string.IsNullOrEmpty(outputStr))
                    {
                        // The df header line has words where digits are required, so it yields no
                        // match. For the row "/dev/sda1 1000 400 600 40% /" the groups are
                        // Filesystem=/dev/sda1, Size=1000, Used=400, Avail=600, UsePercent=40% and
                        // Mounted=/.
                        var pattern = @"(?<Filesystem>\S+)\s+(?<Size>\d+)\s+(?<Used>\d+)\s+(?<Avail>\d+)\s+(?<UsePercent>\d+%)\s+(?<Mounted>\S+)";
                        var regex = new Regex(pattern);

                        var matchs = regex.Matches(outputStr);

                        // Only the column header is logged; the parsed rows are not.
                        _logger.LogWithCallerDetails($"Filesystem\tSize (bytes)\tUsed (bytes)\tAvail (bytes)\tUse%\tMounted on", Serilog.Events.LogEventLevel.Information);

                        // UsePercent keeps its '%' sign as text, while the three size columns are
                        // parsed to long. A value too large for long throws and is caught below.
                        return matchs.Select(match => new DiskMount
                        {
                            fileSystem = match.Groups["Filesystem"].Value,
                            mountedOn = match.Groups["Mounted"].Value,
                            sizeInBytes = long.Parse(match.Groups["Size"].Value),
                            usedSizeInBytes = long.Parse(match.Groups["Used"].Value),
                            usedSizePercent = match.Groups["UsePercent"].Value,
                            availableSizeInBytes = long.Parse(match.Groups["Avail"].Value)
                        }).ToArray();
                    }
                }

                // This is reached when the command failed, reported a non-success status, or
                // returned no text.
                return Array.Empty<DiskMount>();
            }
            catch (Exception ex)
            {
                _logger.LogWithCallerDetails($"An error occurred: {ex.Message}", Serilog.Events.LogEventLevel.Error);
                return Array.Empty<DiskMount>();
            }
        }
    }
}
