/*
 * Screen identifiers are numbered from 1, so the zero value matches no screen.
 */
namespace QuateVia.login
{
    public enum LoginScreens
    {
        RegisterUser = 1,
        LoginUser = 2,
        ForgotPassword = 3,
        changePassword = 4,
        eula = 5,
        intro = 6
    }
}
