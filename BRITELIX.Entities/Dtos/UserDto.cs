namespace BRITELIX.Entities.Dtos;

/// <summary>
/// Holds user profile fields whose names mirror the OpenID Connect standard claims, such as sub,
/// given_name, email_verified and updated_at. The underscores in the property names keep them close
/// to the claim spellings. Only BirthDate and the timestamp differ in type, as a string and a
/// nullable DateTime.
/// </summary>
public class UserDto
{
  public string Sub { get; set; }
  public string Name { get; set; }
  public string Password { get; set; }
  public string Email { get; set; }
  public string Given_Name { get; set; }
  public string Family_Name { get; set; }
  public string Middle_Name { get; set; }
  public string Nickname { get; set; }
  public string Preferred_Username { get; set; }
  public string Profile { get; set; }
  public string Picture { get; set; }
  public string Website { get; set; }
  public bool Email_Verified { get; set; }
  /// <summary>
  /// A single nullable character; null means no value was given.
  /// </summary>
  public char? Gender { get; set; }
  public string BirthDate { get; set; }
  public string ZoneInfo { get; set; }
  public string Locale { get; set; }
  public string Phone_Number { get; set; }
  public bool Phone_Number_Verified { get; set; }
  public DateTime? Updated_At { get; set; }
}
