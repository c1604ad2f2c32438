using static BRITELIX.Utilities.MigrationsHelper;

namespace BRITELIX.Utilities.Tests;

public class MigrationsHelperTests
{
    [Fact]
    public void Migration_status_compares_the_database_with_the_service()
    {
        Assert.Equal(MigrationStatus.UpToDate, CheckDatabaseMigrationStatus([], []));
        Assert.Equal(MigrationStatus.UpToDate, CheckDatabaseMigrationStatus(["m1", "m2"], ["m2", "m1"]));
        Assert.Equal(MigrationStatus.UpMigrationPossible, CheckDatabaseMigrationStatus(["m1"], ["m1", "m2"]));
        Assert.Equal(MigrationStatus.DownMigrationPossible, CheckDatabaseMigrationStatus(["m1", "m2"], ["m1"]));
        Assert.Equal(MigrationStatus.Incompatible, CheckDatabaseMigrationStatus(["m1", "m3"], ["m1", "m2"]));
    }

    [Fact]
    public void All_databases_are_refused_when_one_is_incompatible()
    {
        var migrations = new Dictionary<string, (IEnumerable<string> Code, IEnumerable<string> Applied)>
        {
            ["britelix"] = (["m1", "m2"], ["m1"]),
            ["britelix-idp"] = (["i1"], ["i2"]),
        };

        var (possible, states) = IsAllDatabasesMigrationPossible(migrations, ["britelix", "britelix-idp", "unknown"]);

        Assert.False(possible);
        Assert.Equal(MigrationStatus.UpMigrationPossible, states["britelix"]);
        Assert.Equal(MigrationStatus.Incompatible, states["britelix-idp"]);
        Assert.False(states.ContainsKey("unknown"));
        Assert.True(IsAllDatabasesMigrationPossible(migrations, ["britelix"]).Item1);
    }

    [Fact]
    public void Migration_history_survives_a_round_trip_through_its_file()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;

        var (saved, file) = SaveMigrationsToFile(["m1", " ", " m2 "], folder, "britelix");

        Assert.True(saved);
        Assert.Equal(Path.Combine(folder, "db_britelix__EFMigrationsHistory.txt"), file);
        Assert.Equal(["m1", "m2"], ReadMigrationsFromFile(folder, "britelix"));
        Assert.Null(ReadMigrationsFromFile(folder, "other"));
        Assert.Equal("http://localhost:5001/migration/applied-migrations", UrlFromMigrationIdType("http://localhost:5001", MigrationIdType.Applied));
    }
}
