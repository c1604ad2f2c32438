/*
 * Holds a login's name, password and email, plus optional profile fields whose snake-case names
 * match OpenID Connect standard claims such as sub, given_name and email_verified.
 */
using BRITELIX.Entities.JSONSchemaAttributes;

namespace BRITELIX.Entities.Dtos;

[AttributePreProcessor]
public class LoginDto
{
    [TsIgnore]
    public string Sub { get; set; }

    public required string Name { get; set; }

    public required string Password { get; set; }

    public required string Email { get; set; }

    public string? Given_Name { get; set; }

    public string? Family_Name { get; set; }

    public string? Middle_Name { get; set; }

    public string? Nickname { get; set; }

    public string? Preferred_Username { get; set; }

    public string? Profile { get; set; }

    public string? Picture { get; set; }

    public string? Website { get; set; }

    public bool Email_Verified { get; set; }

    public string? Gender { get; set; }

    public string? BirthDate { get; set; }

    public string? ZoneInfo { get; set; }

    public string? Locale { get; set; }

    public string? Phone_Number { get; set; }

    /// <summary>
    /// Unlike Email_Verified, this is nullable, so a missing phone verification stays null instead
    /// of reading as false.
    /// </summary>
    public bool? Phone_Number_Verified { get; set; }

    public DateTime? Updated_At { get; set; }
}
