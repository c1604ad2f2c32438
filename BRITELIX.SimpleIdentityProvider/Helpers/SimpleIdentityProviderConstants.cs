namespace BRITELIX.SimpleIdentityProvider.Helpers;

public static class SimpleIdentityProviderConstants
{
    public static class Claims
    {
        /// <summary>
        /// Id of the user agent, kept in the bodhi-simpleidp cookie
        /// </summary>
        public const string USER_ID = "user_id";
        public const string USERNAME = "name";
        public const string ROLE = "role";
        public const string SUBJECT = "sub";
        public const string NAME = "name";
        public const string EMAIL = "email";
    }

    public static class Parameters
    {
        public const string RETURN_URL = "ReturnUrl";
        public const string REDIRECT_URI = "redirect_uri";
        public const string LOGOUT_REDIRECT_URI = "post_logout_redirect_uri";
        public const string CHANGE_PASSWORD_REDIRECT_URI = "post_change_password_redirect_uri";
        public const string LANG = "lang";
        public const string LOGOUT_CONFIRMATION = "logout_confirmation";
    }

    public static class DefaultRoles
    {
        public const string ADMINISTRATOR = "administrator";
        public const string STANDARD = "standard";
    }
}
