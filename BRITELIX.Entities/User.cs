/*
 * Maps a user row whose column names follow the OpenID Connect standard claim names, so each
 * property holds one claim. Name is the only required member, and every other column may be null.
 * Screens is neither mapped to the database nor serialized to JSON, so it holds data only in
 * memory.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace BRITELIX.Entities;

public class User
{
    //Basic Claims
    [Column("sub", TypeName = "varchar")]
    public string? Sub { get; set; }

    /// <summary>
    /// Because Name is required, every object initializer must set it or the code does not compile.
    /// </summary>
    [Column("name", TypeName = "varchar")]
    public required string Name { get; set; }

    [Column("password", TypeName = "varchar")]
    public string? Password { get; set; }

    //Email Claims
    [Column("email", TypeName = "varchar")]
    public string? Email { get; set; }

    //Profile Claims

    [Column("given_name", TypeName = "varchar")]
    public string? Given_Name { get; set; }

    [Column("family_name", TypeName = "varchar")]
    public string? Family_Name { get; set; }

    [Column("middle_name", TypeName = "varchar")]
    public string? Middle_Name { get; set; }

    [Column("nickname", TypeName = "varchar")]
    public string? Nickname { get; set; }

    [Column("preferred_username", TypeName = "varchar")]
    public string? Preferred_Username { get; set; }

    [Column("profile", TypeName = "varchar")]
    public string? Profile { get; set; }

    [Column("picture", TypeName = "varchar")]
    public string? Picture { get; set; }

    [Column("website", TypeName = "varchar")]
    public string? Website { get; set; }

    /// <summary>
    /// Nullable, so an unknown verification state (null) stays distinct from false.
    /// </summary>
    [Column("email_verified")]
    public bool? Email_Verified { get; set; }

    /// <summary>
    /// A single char is stored in a varchar column, so only one character of gender fits.
    /// </summary>
    [Column("gender", TypeName = "varchar")]
    public char? Gender { get; set; }

    /// <summary>
    /// The birth date is kept as text, so nothing here checks its format.
    /// </summary>
    [Column("birthdate", TypeName = "varchar")]
    public string? BirthDate { get; set; }

    [Column("zoneinfo", TypeName = "varchar")]
    public string? ZoneInfo { get; set; }

    [Column("locale", TypeName = "varchar")]
    public string? Locale { get; set; }

    [Column("phone_number", TypeName = "varchar")]
    public string? Phone_Number { get; set; }

    [Column("phone_number_verified")]
    public bool? Phone_Number_Verified { get; set; }

    /// <summary>
    /// Nullable, so rows never updated can leave the timestamp empty.
    /// </summary>
    [Column("updated_at", TypeName = "timestamp")]
    public DateTime? Updated_At { get; set; }

    [NotMapped]
    [JsonIgnore]
    public List<Screen>? Screens { get; set; }
}
