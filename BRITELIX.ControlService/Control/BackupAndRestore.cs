/*
 * Checks free disk space before a multi-database backup or restore, and restores every configured
 * database by swapping in freshly restored copies. The three check methods read available space
 * from the first mount that FileHelper reports and require 100 MiB plus a size-based margin. When
 * free space comes back as zero or there is no mount, they pass with status "success".
 * RestoreMultipleDBs restores each dump into a "_temp_new" database and, if needed, validates
 * migrations on those copies. It then renames the live databases to "_temp_old" and promotes the
 * new ones to the live names. Its finally block removes leftovers and, on failure, puts the
 * original databases back.
 */
using System.IO.Compression;
using BRITELIX.ControlService.Helpers;
using BRITELIX.ControlService.Model;
using BRITELIX.Utilities;

namespace BRITELIX.ControlService.Control;
public class BackupAndRestore
{
	/// <summary>
	/// One static logger instance is shared by every BackupAndRestore object.
	/// </summary>
	private static readonly BRITELIX.ErrorLogger.ILoggingProvider _logger = BRITELIX.ErrorLogger.LoggingProvider.Instance;
	private readonly DatabasesConfig _dbConfig;
	private readonly DatabaseHelper _databaseHelper;
	private readonly Helpers.MigrationsHelper _migrationsHelper;
	public BackupAndRestore(DatabasesConfig dbConfig, DatabaseHelper databaseHelper, Helpers.MigrationsHelper migrationsHelper)
	{
		_dbConfig = dbConfig;
		_databaseHelper = databaseHelper;
		_migrationsHelper = migrationsHelper;
	}

	/// <summary>
	/// Sums the sizes of all configured databases and requires 100 MiB plus 10% of that total to be
	/// free. A database whose size lookup fails is left out of the sum. On success the result's
	/// data carries the mount that was checked.
	/// </summary>
	public async Task<(bool succes, ControlResponse result)> CheckForMinimumDiskSpaceForMultipleDbBackup()
	{
		var mount = FileHelper.GetMountsInfo()?.FirstOrDefault();
		var availableDiskSpaceInBytes = mount?.availableSizeInBytes ?? 0;
		// A reading of zero is treated as unknown rather than full, so the check passes and the
		// backup proceeds.
		if (availableDiskSpaceInBytes == 0)
		{
			_logger.LogWithCallerDetails("Failed to get the available disk free space?, continue and hope for the best.", Serilog.Events.LogEventLevel.Error);
			return (true, new ControlResponse()
			{
				status = "success",
				message = "Failed to get the available disk free space?, continue and hope for the best.",
			});
		}
		_logger.LogWithCallerDetails($"Total free disk size is {availableDiskSpaceInBytes} bytes", Serilog.Events.LogEventLevel.Information);

		//get the total size of the databases
		long totalDbSizeInBytes = 0;
		foreach (var dbName in _dbConfig.DataBaseNames)
		{
			var (succes, size) = await _databaseHelper.GetDatabaseSizeInBytes(dbName);
			if (succes)
			{
				totalDbSizeInBytes += size;
			}
		}
		// Zero here means every size lookup failed or every database reported zero bytes; either
		// way the check passes instead of blocking.
		if (totalDbSizeInBytes == 0)
		{
			_logger.LogWithCallerDetails("Failed to get the total size of the databases?, continue and hope for the best.", Serilog.Events.LogEventLevel.Error);
			return (true, new ControlResponse()
			{
				status = "success",
				message = "Failed to get the total size of the databases?, continue and hope for the best.",
			});
		}
		_logger.LogWithCallerDetails($"Total size of the databases is {totalDbSizeInBytes} bytes", Serilog.Events.LogEventLevel.Information);
		
		//the database will be dumped as an SQL file which takes 7-10 times the size on disk, we don't want to pre-allocate the whole needed space, so add 10% and enough space for the overhead
		var minRequiredDiskSpaceInBytes = (long)1024 * 1024 * 100 + (long)(totalDbSizeInBytes * 0.1);

		// Example: databases totalling 2147483648 bytes need 104857600 + 214748364 = 319605964
		// bytes free.
		if (minRequiredDiskSpaceInBytes > availableDiskSpaceInBytes)
		{
			_logger.LogWithCallerDetails("Not enough disk space to store the dump files, exit GetDbBackup.", Serilog.Events.LogEventLevel.Error);
			// The ControlResponseWithCode carries a machine-readable code, so callers can tell a
			// disk-space refusal apart from other errors.
			return (false, new ControlResponseWithCode()
			{
				status = "error",
				message = "Not enough disk space to store the dump files, exit GetDbBackup.",
				data = new ControlResponseCode()
				{
					code = "db_not_enough_disk_space_for_backup",
					description = "Not enough disk space to store the dump files, exit GetDbBackup.",
				}
			});
		}
		_logger.LogWithCallerDetails($"Minimun free disk space check constraint was passed.", Serilog.Events.LogEventLevel.Information);
		return (true, new ControlResponse()
		{
			status = "success",
			message = "Minimun free disk space check constraint was passed.",
			data = mount
		});
	}

	/// <summary>
	/// Checks room to extract an uploaded archive: 100 MiB plus 1.1 times the zip size must be
	/// free. Example: a 524288000-byte zip needs 104857600 + 576716800 = 681574400 bytes.
	/// </summary>
	public (bool succes, ControlResponse result) CheckZipFileForMinDiskSpaceForRestoreMultipleDbs(long zipFileSizeInBytes)
	{
		var mount = FileHelper.GetMountsInfo()?.FirstOrDefault();
		var availableDiskSpaceInBytes = mount?.availableSizeInBytes ?? 0;
		if (availableDiskSpaceInBytes == 0)
		{
			_logger.LogWithCallerDetails("Failed to get the available disk free space?, continue and hope for the best.", Serilog.Events.LogEventLevel.Error);
			return (true, new ControlResponse()
			{
				status = "success",
				message = "Failed to get the available disk free space?, continue and hope for the best.",
			});
		}
		_logger.LogWithCallerDetails($"Total free disk size is {availableDiskSpaceInBytes} bytes", Serilog.Events.LogEventLevel.Information);

		// The product is computed as a double and truncated to long before the fixed 100 MiB is
		// added.
		var minRequiredDiskSpaceInBytes = (long)1024 * 1024 * 100 + (long)(zipFileSizeInBytes * 1.1);

		if (minRequiredDiskSpaceInBytes > availableDiskSpaceInBytes)
		{
			_logger.LogWithCallerDetails("Not enough disk space to unzip the uploaded file.", Serilog.Events.LogEventLevel.Error);
			return (false, new ControlResponseWithCode()
			{
				status = "error",
				message = "Not enough disk space to unzip the uploaded file.",
				data = new ControlResponseCode()
				{
					code = "db_not_enough_disk_space_for_backup_unzip",
					description = "Not enough disk space to unzip the uploaded file.",
				}
			});
		}
		_logger.LogWithCallerDetails($"Minimun free disk space check constraint was passed.", Serilog.Events.LogEventLevel.Information);
		return (true, new ControlResponse()
		{
			status = "success",
			message = "Minimun free disk space check constraint was passed.",
			data = mount
		});
	}

	/// <summary>
	/// Uses the same formula as the zip check, applied to the combined size of the extracted dump
	/// files before they are restored.
	/// </summary>
	public (bool succes, ControlResponse result) CheckDbDumpsForMinDiskSpaceForRestoreMultipleDbs(long totalDumppedFilesSizeInBytes)
	{
		var mount = FileHelper.GetMountsInfo()?.FirstOrDefault();
		var availableDiskSpaceInBytes = mount?.availableSizeInBytes ?? 0;
		if (availableDiskSpaceInBytes == 0)
		{
			_logger.LogWithCallerDetails("Failed to get the available disk free space?, continue and hope for the best.", Serilog.Events.LogEventLevel.Information);
			return (true, new ControlResponse()
			{
				status = "success",
				message = "Failed to get the available disk free space?, continue and hope for the best.",
			});
		}
		_logger.LogWithCallerDetails($"Total free disk size is {availableDiskSpaceInBytes} bytes", Serilog.Events.LogEventLevel.Information);

		var minRequiredDiskSpaceInBytes = (long)1024 * 1024 * 100 + (long)(totalDumppedFilesSizeInBytes * 1.1);

		if (minRequiredDiskSpaceInBytes > availableDiskSpaceInBytes)
		{
			_logger.LogWithCallerDetails("Not enough disk space to restore the DBs from dump files.", Serilog.Events.LogEventLevel.Error);
			return (false, new ControlResponseWithCode()
			{
				status = "error",
				message = "Not enough disk space to restore the DBs from dump files.",
				data = new ControlResponseCode()
				{
					code = "db_not_enough_disk_space_for_restore",
					description = "Not enough disk space to restore the DBs from dump files.",
				}
			});
		}
		_logger.LogWithCallerDetails($"Minimun free disk space check constraint was passed.", Serilog.Events.LogEventLevel.Information);
		return (true, new ControlResponse()
		{
			status = "success",
			message = "Minimun free disk space check constraint was passed.",
			data = mount
		});
	}

	/// <summary>
	/// Returns the migration flag alongside the response. When dbMigrationValidationDone is true,
	/// the incoming dbMigrationRequired is passed back unchanged; otherwise it is recomputed from
	/// the restored copies.
	/// </summary>
	public async Task<(bool dbMigrationRequired, ControlResponse result)> RestoreMultipleDBs(
		string extractionPath, 
		bool dbMigrationRequired, 
		bool dbMigrationValidationDone, 
		IDictionary<string, IEnumerable<string>> serviceMigrationHistory)
	{
		// With no configured databases nothing is created or renamed, and the finally block's
		// loops have nothing to do.
		if (_dbConfig.DataBaseNames.Length == 0)
		{
			_logger.LogWithCallerDetails("All databases restored successfully: nothing to restore.", Serilog.Events.LogEventLevel.Information);
			return (dbMigrationRequired, new ControlResponseWithCode()
			{
				status = "success",
				message = "No databases to restore",
				data = new ControlResponseCode()
				{
					code = "db_no_databases_to_restore",
					description = "No databases to restore",
				}
			});
		}

		// These two lists record only the renames that actually succeeded, so the finally block
		// reverses exactly those and nothing more.
		List<string> renamedOldDbNames = new();
		List<string> finishedDbNames = new();
		// Stays false on every early return and on any exception, which makes the finally block
		// roll back.
		bool allGood = false;
		int dbCount;
		try
		{
			// Each phase counts successes and stops at the first failure, so a count below the
			// number of configured databases means the phase failed.
			dbCount = 0;
			foreach (var name in _dbConfig.DataBaseNames)
			{
				var tempNewDbName = name + "_temp_new";
				var createdEmptyTempNewDb = await _databaseHelper.CreateDatabase(tempNewDbName);
				if (createdEmptyTempNewDb == false)
				{
					break;
				}
				dbCount++;
			}
			if (dbCount != _dbConfig.DataBaseNames.Length)
			{
				_logger.LogWithCallerDetails("Error not all temp_new empty databases were created.", Serilog.Events.LogEventLevel.Error);
				return (dbMigrationRequired, new ControlResponseWithCode()
				{
					status = "error",
					message = $"Error: not all temp_new empty databases were created",
					data = new ControlResponseCode()
					{
						code = "db_not_all_temp_new_empty_databases_created",
						description = "not all temp_new empty databases were created",
					}
				});
			}


			dbCount = 0;
			foreach (var dbName in _dbConfig.DataBaseNames)
			{
				//restore the new databases from the dump files
				var tempNewDbName = dbName + "_temp_new";
				// Each dump file is found in extractionPath under the name
				// BackupFileNameFromDbName gives for that database.
				var fileFullPath = Path.Combine(extractionPath, _databaseHelper.BackupFileNameFromDbName(dbName));
				var pgRestored = await _databaseHelper.RunPgRestore(fileFullPath, tempNewDbName);
				if (pgRestored == false)
				{
					break;
				}
				dbCount++;
			}
			if (dbCount != _dbConfig.DataBaseNames.Length)
			{
				_logger.LogWithCallerDetails("Error not all databases were restored to temp_new.", Serilog.Events.LogEventLevel.Error);
				return (dbMigrationRequired, new ControlResponseWithCode()
				{
					status = "error",
					message = $"Error: not all databases were restored to temp_new",
					data = new ControlResponseCode()
					{
						code = "db_not_all_databases_restored_to_temp_new",
						description = "not all databases were restored to temp_new",
					}
				});
			}

			// Validation runs against the "_temp_new" copies, so the live databases are still
			// untouched if it rejects the restore.
			if (!dbMigrationValidationDone)
			{
				// migration check
				var (succes, schemaMigrations, errorResult) =
					await _migrationsHelper.DumpDbHistoryAndCheckIfAllDatabasesMigrationIsPossible(
						extractionPath,
						serviceMigrationHistory, "_temp_new");
				if (succes == false)
				{
					_logger.LogWithCallerDetails("Error incompatible database versions found", Serilog.Events.LogEventLevel.Error);
					return (dbMigrationRequired, errorResult);
				}
				// Migration is required if any database's status is not UpToDate. An empty
				// schemaMigrations makes All return true, so the flag becomes false.
				dbMigrationRequired = !schemaMigrations.All(x => x.Value == BRITELIX.Utilities.MigrationsHelper.MigrationStatus.UpToDate);
				_logger.LogWithCallerDetails($"Compatible database versions found, dbMigrationRequired = {dbMigrationRequired}", Serilog.Events.LogEventLevel.Information);
			}

			dbCount = 0;
			foreach (var name in _dbConfig.DataBaseNames)
			{
				// PostgreSQL refuses to rename a database that has other sessions connected, so
				// live connections are closed before the rename phase.
				var dropped = await _databaseHelper.DropDatabaseConnections(name);
				if (dropped == false)
				{
					break;
				}
				dbCount++;
			}
			if (dbCount != _dbConfig.DataBaseNames.Length)
			{
				_logger.LogWithCallerDetails("Error not all SQL connections were dropped.", Serilog.Events.LogEventLevel.Error);
				return (dbMigrationRequired, new ControlResponseWithCode()
				{
					status = "error",
					message = $"Error not all SQL connections were dropped.",
					data = new ControlResponseCode()
					{
						code = "db_not_all_SQL_connections_dropped",
						description = "not all SQL connections were dropped",
					}
				});
			}

			//clean up if there was a previous failed restore
			foreach (var dbName in _dbConfig.DataBaseNames)
			{
				// Drops any "_temp_old" left by an earlier attempt so the rename below does not
				// collide with it. The result of the drop is ignored.
				var oldTempDbName = dbName + "_temp_old";
				await _databaseHelper.DropDatabase(oldTempDbName);
			}


			dbCount = 0;
			foreach (var dbName in _dbConfig.DataBaseNames)
			{
				//rename the existing databases with the _temp_old suffix
				var newDbName = dbName + "_temp_old";
				var renamed = await _databaseHelper.RenameDatabase(dbName, newDbName);
				if (renamed == false)
				{
					break;
				}
				dbCount++;
				// A name is recorded only after its rename succeeds, so rollback never renames a
				// database that was not moved.
				renamedOldDbNames.Add(dbName);
			}

			if (dbCount != _dbConfig.DataBaseNames.Length)
			{
				_logger.LogWithCallerDetails("Error: not all original databases were renamed to temp_old.", Serilog.Events.LogEventLevel.Error);
				return (dbMigrationRequired, new ControlResponseWithCode()
				{
					status = "error",
					message = $"Error: not all original databases were renamed to temp_old.",
					data = new ControlResponseCode()
					{
						code = "db_not_all_original_databases_renamed_to_temp_old",
						description = "not all original databases were renamed to temp_old",
					}
				});
			}


			dbCount = 0;
			foreach (var dbName in _dbConfig.DataBaseNames)
			{
				//rename the new databases without the _temp_new suffix
				var newDbName = dbName + "_temp_new";
				// Promotes the restored copy to the live name; this only works because the
				// original no longer holds that name.
				var renamed = await _databaseHelper.RenameDatabase(newDbName, dbName);
				if (renamed == false)
				{
					break;
				}
				dbCount++;
				// Recorded so that, on failure, this promoted copy is dropped before the original
				// is renamed back.
				finishedDbNames.Add(dbName);
			}
			if (dbCount != _dbConfig.DataBaseNames.Length)
			{
				_logger.LogWithCallerDetails("Error: not all temp_new databases were renamed to original.", Serilog.Events.LogEventLevel.Error);
				return (dbMigrationRequired, new ControlResponseWithCode()
				{
					status = "error",
					message = $"Error: not all temp_new databases were renamed to original.",
					data = new ControlResponseCode()
					{
						code = "db_not_all_temp_new_databases_renamed_to_original",
						description = "not all temp_new databases were renamed to original",
					}
				});
			}

			// Set just before returning; the finally block still runs afterwards and reads this
			// value.
			allGood = true;
			_logger.LogWithCallerDetails("Success: all databases restored successfully.", Serilog.Events.LogEventLevel.Information);
			return (dbMigrationRequired, new ControlResponseWithCode()
			{
				status = "success",
				message = "Success: all databases restored successfully.",
				data = new ControlResponseCode()
				{
					code = "db_all_databases_restored",
					description = "Success: all databases restored successfully.",
				}
			});
		}
		finally
		{
			//clean up the new DBs
			foreach (var name in _dbConfig.DataBaseNames)
			{
				// After a full success the "_temp_new" names no longer exist, so these drops only
				// matter when a restore stopped partway. Their results are ignored.
				var newDbName = name + "_temp_new";
				await _databaseHelper.DropDatabase(newDbName);
			}
			// Rollback order matters: the promoted copies are dropped first to free the live
			// names, and only then are the "_temp_old" originals renamed back.
			if (!allGood)
			{
				//rename back the old databases
				foreach(var fn in finishedDbNames)
				{
					await _databaseHelper.DropDatabase(fn);
				}
				foreach (var name in renamedOldDbNames)
				{
					var oldDbName = name + "_temp_old";
					await _databaseHelper.RenameDatabase(oldDbName, name);
				}
			}
			// The "_temp_old" copies are dropped only when the restore succeeded and no migration
			// is required; otherwise they are left in place.
			if (allGood && !dbMigrationRequired)
			{
				//clean up the old DBs
				foreach (var name in _dbConfig.DataBaseNames)
				{
					var oldDbName = name + "_temp_old";
					await _databaseHelper.DropDatabase(oldDbName);
				}
			}
		}

	}
}
