namespace BRITELIX.Entities.Constants;

/// <summary>User roles; the names are the authorization policy names of AuthExtensions.AddAuth.</summary>
public enum UserRole
{
    Administrator,
    Standard,
    AdministratorOrStandard
}
