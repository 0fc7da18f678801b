/*
 * One WCF channel to a service of the terminal server over BasicHttpBinding. The channel is made
 * and opened in the constructor, and the constructor also connects to the endpoint's host and
 * port, so a server that does not accept connections fails here rather than at the first call;
 * MultiAddressClientBase relies on that to move on to the next address. Derived classes choose the
 * client credential: over https it is sent at the transport level, over plain http a login goes
 * in the HTTP Authorization header and a certificate is only held on the credentials.
 */
using System;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;

namespace Network.ServiceClients.Base
{
    public abstract class WcfClientBase<T> where T : class
    {
        private readonly ChannelFactory<T> factory;

        protected WcfClientBase(EndpointAddress address, HttpClientCredentialType credentialType, Action<ClientCredentials> setCredentials)
        {
            bool https = address.Uri.Scheme == Uri.UriSchemeHttps;
            BasicHttpSecurityMode mode = https ? BasicHttpSecurityMode.Transport :
                credentialType == HttpClientCredentialType.Basic ? BasicHttpSecurityMode.TransportCredentialOnly : BasicHttpSecurityMode.None;
            var binding = new BasicHttpBinding(mode) { MaxReceivedMessageSize = int.MaxValue, ReaderQuotas = XmlDictionaryReaderQuotas.Max };
            if (mode != BasicHttpSecurityMode.None)
                binding.Security.Transport.ClientCredentialType = credentialType;

            factory = new ChannelFactory<T>(binding, address);
            setCredentials(factory.Credentials);
            Client = factory.CreateChannel();
            try
            {
                Communicator.Open();
                Connect(address.Uri, binding.OpenTimeout);
            }
            catch (Exception)
            {
                Abort();
                throw;
            }
        }

        public T Client { get; private set; }

        public ICommunicationObject Communicator
        {
            get { return (ICommunicationObject)Client; }
        }

        public IContextChannel ContextChannel
        {
            get { return (IContextChannel)Client; }
        }

        public ServiceEndpoint Endpoint
        {
            get { return factory.Endpoint; }
        }

        public CommunicationState State
        {
            get { return Communicator.State; }
        }

        public void Close()
        {
            Communicator.Close();
            factory.Close();
        }

        public void Abort()
        {
            Communicator.Abort();
            factory.Abort();
        }

        private static void Connect(Uri uri, TimeSpan timeout)
        {
            using (var client = new TcpClient())
            {
                IAsyncResult result = client.BeginConnect(uri.Host, uri.Port, null, null);
                if (!result.AsyncWaitHandle.WaitOne(timeout))
                    throw new TimeoutException(string.Format("Сервер {0} не ответил за {1}", uri, timeout));
                client.EndConnect(result);
            }
        }
    }
}
