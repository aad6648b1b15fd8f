/*
 * Accepts only the user name and password pair fixed at construction. Both strings must match
 * exactly, with case counted, so any other pair is refused.
 */
namespace FtpTest.FtpServer.Authenticate
{
    public class SimpleAuthenticator : IAuthenticator
    {
        private readonly string userName;
        private readonly string password;

        public SimpleAuthenticator(string userName, string password)
        {
            this.userName = userName;
            this.password = password;
        }

        public bool Authenticate (string userName, string password)
        {
            return this.userName == userName && this.password == password;
        }
    }
}
