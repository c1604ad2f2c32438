namespace BRITELIX.SimpleIdentityProvider.Model;

public enum UserType
{
    Administrator,
    Standard
}
