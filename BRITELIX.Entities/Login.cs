using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace BRITELIX.Entities;

public class Login
{
    /// <summary>
    /// Subject (identifier) that uniquely identifies the end-user at the authorization server
    /// in the scope of the claim issuer.
    /// </summary>
    [Column("sub", TypeName = "varchar")]
    public string? Sub { get; set; }

    /// <summary>
    /// Full name, possibly including title and suffixes, ordered according to the end-user's locale and preferences.
    /// </summary>
    [Column("name", TypeName = "varchar")]
    public required string Name { get; set; }

    /// <summary>
    /// Encrypted password.
    /// </summary>
    [Column("password", TypeName = "varchar")]
    public required string Password { get; set; }

    /// <summary>
    /// E-mail address. This is a custom claim and is not part of the official 'profile' scope.
    /// </summary>
    [Column("email", TypeName = "varchar")]
    public required string Email { get; set; }

    /// <summary>
    /// Given (first) name(s) or first name, ordered according to the end-user's locale and preferences.
    /// </summary>
    [Column("given_name", TypeName = "varchar")]
    public string? Given_Name { get; set; }

    /// <summary>
    /// Surname(s) or last name(s), ordered according to the end-user's locale and preferences.
    /// </summary>
    [Column("family_name", TypeName = "varchar")]
    public string? Family_Name { get; set; }

    /// <summary>
    /// Middle name(s) of the end-user. 
    /// Multiple middle names are space-delimited and ordered according to the end-user's locale and preferences.
    /// </summary>
    [Column("middle_name", TypeName = "varchar")]
    public string? Middle_Name { get; set; }

    /// <summary>
    /// Casual name of the end-user that may or may not be the same as the given_name. 
    /// For instance, a nickname value of Mike might be returned alongside a given_name value of Michael.
    /// </summary>
    [Column("nickname", TypeName = "varchar")]
    public string? Nickname { get; set; }

    /// <summary>
    /// Shorthand name by which the end-user wishes to be referred to at the RP.
    /// </summary>
    [Column("preferred_username", TypeName = "varchar")]
    public string? Preferred_Username { get; set; }

    /// <summary>
    /// URL of the end-user's profile page.  The contents of this Web page SHOULD be about the end-user.
    /// </summary>
    [Column("profile", TypeName = "varchar")]
    public string? Profile { get; set; }

    /// <summary>
    /// URL of the end-user's profile picture.
    /// </summary>
    [Column("picture", TypeName = "varchar")]
    public string? Picture { get; set; }

    /// <summary>
    /// URL of the end-user's Web page or blog. This Web page SHOULD contain information published by the end-user or an organization that the end-user is affiliated with.
    /// </summary>
    [Column("website", TypeName = "varchar")]
    public string? Website { get; set; }

    /// <summary>
    /// <see langword="True"/> if the end-user's e-mail address has been verified; otherwise <see langword="false"/>.
    /// When this Claim Value is <see langword="true"/>, this means that the OP took affirmative steps to ensure that this e-mail address was controlled by the end-user at the time the verification was performed.
    /// When the email_verified claim is <see langword="false"/>, the RP MAY ask the end-user to verify the email address before relying on it for personalized communication.
    /// </summary>
    [Column("email_verified")]
    public bool? Email_Verified { get; set; }

    /// <summary>
    /// End-user's gender. Values defined by this specification are female and male. 
    /// </summary>
    [Column("gender", TypeName = "varchar")]
    public string? Gender { get; set; }

    /// <summary>
    /// End-user's birthday, represented as a string value.
    /// </summary>
    [Column("birthdate", TypeName = "varchar")]
    public string? BirthDate { get; set; }

    /// <summary>
    /// String from zoneinfo [zoneinfo] time zone database representing the end-user's time zone. 
    /// For example, Europe/Paris or America/Los_Angeles.
    /// </summary>
    [Column("zoneinfo", TypeName = "varchar")]
    public string? ZoneInfo { get; set; }

    /// <summary>
    /// End-user's locale, represented as a BCP47 [RFC5646] language tag.
    /// </summary>
    [Column("locale", TypeName = "varchar")]
    public string? Locale { get; set; }

    /// <summary>
    /// End-user's preferred telephone number.
    /// </summary>
    [Column("phone_number", TypeName = "varchar")]
    public string? Phone_Number { get; set; }

    /// <summary>
    /// <see langword="True"/> if the end-user's phone number has been verified; otherwise <see langword="false"/>.
    /// When this Claim Value is <see langword="true"/>, this means that the OP took affirmative steps to ensure that this phone number was controlled by the end-user at the time the verification was performed.
    /// The means by which a phone number is verified is context-specific, and dependent upon the trust framework or contractual agreement within which the parties are operating.
    /// When the phone_number_verified claim is <see langword="false"/>, the RP MAY ask the end-user to verify the phone number before relying on it for personalized communication.
    /// </summary>
    [Column("phone_number_verified")]
    public bool? Phone_Number_Verified { get; set; }

    /// <summary>
    /// Time the end-user's information was last updated.
    /// </summary>
    [Column("updated_at")]
    public DateTime? Updated_At { get; set; }

    [Column("role", TypeName = "varchar")]
    public string? Role { get; set; }
}
