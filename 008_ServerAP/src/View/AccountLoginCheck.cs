/*
 * Result codes for validating a username and password entry.
 */
namespace ServerAP.View
{
    public enum AccountLoginCheck
    {
        Default = 0,
        UsernameError = 1,
        PasswordError = 2,
        PasswordNotMatch = 3,
    }
}
