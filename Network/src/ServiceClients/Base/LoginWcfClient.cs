/*
 * A channel that signs in with a login and password (HTTP basic authentication); with no login it
 * calls anonymously.
 */
using System.ServiceModel;

namespace Network.ServiceClients.Base
{
    public class LoginWcfClient<T> : WcfClientBase<T> where T : class
    {
        public LoginWcfClient(EndpointAddress address, string login, string password)
            : base(address, login != null ? HttpClientCredentialType.Basic : HttpClientCredentialType.None, credentials =>
            {
                credentials.UserName.UserName = login;
                credentials.UserName.Password = password;
            })
        {
        }
    }
}
