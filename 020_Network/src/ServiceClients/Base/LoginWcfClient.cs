/*
 * A channel that signs in with a login and password (HTTP basic authentication).
 */
using System.ServiceModel;

namespace Network.ServiceClients.Base
{
    public class LoginWcfClient<T> : WcfClientBase<T> where T : class
    {
        public LoginWcfClient(EndpointAddress address, string login, string password)
            : base(address, HttpClientCredentialType.Basic, credentials =>
            {
                credentials.UserName.UserName = login;
                credentials.UserName.Password = password;
            })
        {
        }
    }
}
