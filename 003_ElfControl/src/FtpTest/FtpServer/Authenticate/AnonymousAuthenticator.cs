/*
 * Accepts any login whose user name is "anonymous" in any letter case, and never checks the
 * password.
 */
namespace FtpTest.FtpServer.Authenticate
{
    public class AnonymousAuthenticator : IAuthenticator
    {
        public bool Authenticate(string userName, string password)
        {
            return userName.ToUpper() == "ANONYMOUS";
        }
    }
}
