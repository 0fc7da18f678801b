/*
 * Opens a WCF channel to the first address in an ordered list that accepts a connection, falling
 * back to one reserve address, and keeps that channel with the configured timeouts applied. Open
 * walks Addresses, marks each one Reachable or not, and raises OnOpened or OnOpenFailed. Every new
 * connector passes through the CommunicationObject setter, which subscribes to its Faulted event
 * and copies the stored timeouts onto it. A fault closes the channel through CloseCommunicator,
 * and the timeout setters re-apply changed values to a channel that is already open. Derived
 * classes must fill Addresses and Reserve before Open is called, and reach the service through
 * Client.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Interfaces.Network;
using log4net;
using Garvifen.Common.BusinessObjects;
using Interfaces.Network.Event;

namespace Network.ServiceClients.Base
{
    public abstract class MultiAddressClientBase<T> : global::Interfaces.IEventDisposable, IDisposable, IMultiAddressClientBase where T : class
    {
        /// <summary>
        /// Authenticates with a client certificate; CreateConnector takes the certificate path
        /// whenever this is non-null.
        /// </summary>
        protected MultiAddressClientBase(X509Certificate2 certificate) : this()
        {
            this.certificate = certificate;
        }

        /// <summary>
        /// Authenticates with a login and password, which CreateConnector uses only when no
        /// certificate was given.
        /// </summary>
        protected MultiAddressClientBase(string login, string password) : this()
        {
            this.login = login;
            this.password = password;
        }

        /// <summary>
        /// Runs before the body of either protected constructor. The logger name comes from the
        /// runtime type, so a derived class named FooClient logs to "FooClientLogger". Timeouts are
        /// read from settings as seconds. No channel exists yet, so the setters only store the
        /// values and the CommunicationObject setter applies them later.
        /// </summary>
        private MultiAddressClientBase()
        {
            logger = LogManager.GetLogger(string.Format("{0}Logger", GetType().Name));

            OpenTimeout = TimeSpan.FromSeconds(ConnectionManager.NetworkSettings.OpenTimeout);
            CloseTimeout = TimeSpan.FromSeconds(ConnectionManager.NetworkSettings.CloseTimeout);
            OperationTimeout = TimeSpan.FromSeconds(ConnectionManager.NetworkSettings.OperationTimeout);
            SendTimeout = TimeSpan.FromSeconds(ConnectionManager.NetworkSettings.SendTimeout);
        }

        public void Open()
        {
            Exception ex = null;

            // Addresses are tried in order. The first success ends Open, and the exceptions from
            // earlier failures are dropped.
            foreach (Address address in Addresses)
            {
                try
                {
                    CommunicationObject = CreateConnector(BuildEnpoint(address));
                    address.Reachable = true;
                    InvokeOnOpened(new NetworkAddressEventArgs(address));

                    return;
                }
                catch (Exception e)
                {
                    // Closes whatever connector CommunicationObject holds at this point, so no
                    // half-open channel is left before the next attempt.
                    CloseCommunicator();
                    address.Reachable = false;
                    logger.ErrorFormat("Ошибка подключения по адресу {0}", address.Uri);
                    InvokeOnOpenFailed(new NetworkAddressEventArgs(address));
                    ex = e;
                }
            }

            // The reserve is tried only when it is set and is not already in the list, so a
            // reserve equal to a listed Uri is not dialled twice. Success here sets no Reachable
            // flag and raises no OnOpened event.
            if (Reserve != null && Addresses.All(o => o.Uri != Reserve))
            {
                try
                {
                    CommunicationObject = CreateConnector(BuildEnpoint(new Address(Reserve)));
                    return;
                }
                catch (Exception e)
                {
                    CloseCommunicator();
                    logger.ErrorFormat("Ошибка подключения по адресу {0}", Reserve);
                    InvokeOnOpenFailed(new NetworkAddressEventArgs(new Address(Reserve)));
                    ex = e;
                }
            }

            // Throws the last failure only when every attempt failed. With an empty Addresses list
            // and no usable reserve, ex stays null and Open returns without opening a channel.
            if (ex != null)
                throw ex;
        }

        /// <summary>
        /// Ordered primary addresses set by derived classes; the Reachable flag on each records the
        /// outcome of the latest Open.
        /// </summary>
        public Address[] Addresses { get; protected set; }

        public Uri Reserve { get; protected set; }

        public event EventHandler<NetworkAddressEventArgs> OnOpened;

        private void InvokeOnOpened(NetworkAddressEventArgs e)
        {
            // Copies the delegate to a local first, so an unsubscribe on another thread between
            // the null check and the call cannot cause a null invocation.
            EventHandler<NetworkAddressEventArgs> handler = OnOpened;
            if (handler != null) handler(this, e);
        }

        public event EventHandler<NetworkAddressEventArgs> OnOpenFailed;

        private void InvokeOnOpenFailed(NetworkAddressEventArgs e)
        {
            EventHandler<NetworkAddressEventArgs> handler = OnOpenFailed;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Chooses the credential kind fixed by the constructor: a non-null certificate gives a
        /// certificate client, and otherwise the stored login and password are used.
        /// </summary>
        protected WcfClientBase<T> CreateConnector(EndpointAddress address)
        {
            return certificate != null ? (WcfClientBase<T>)new CertificateWcfClient<T>(address, certificate) : new LoginWcfClient<T>(address, login, password);
        }
        private readonly ILog logger;
        private readonly X509Certificate2 certificate;
        private readonly string login;
        private readonly string password;

        /// <summary>
        /// Holds the current connector. Assigning it moves the Faulted subscription from the old
        /// connector to the new one, so a fault in a replaced channel does not close the current
        /// one. It also pushes the stored operation, open, send and close timeouts onto the new
        /// channel.
        /// </summary>
        protected WcfClientBase<T> CommunicationObject
        {
            get
            {
                return communicationObject;
            }

            set
            {
                if (communicationObject != null)
                {
                    if (communicationObject.Communicator != null)
                        communicationObject.Communicator.Faulted -= CommunicationObjectOnFaulted;
                }

                communicationObject = value;

                if (communicationObject != null)
                {
                    if (communicationObject.Communicator != null)
                        communicationObject.Communicator.Faulted += CommunicationObjectOnFaulted;

                    if (communicationObject.ContextChannel != null)
                        communicationObject.ContextChannel.OperationTimeout = OperationTimeout;

                    if (communicationObject.Endpoint != null && communicationObject.Endpoint.Binding != null)
                    {
                        Binding binding = communicationObject.Endpoint.Binding;
                        binding.OpenTimeout = OpenTimeout;
                        binding.SendTimeout = SendTimeout;
                        binding.CloseTimeout = CloseTimeout;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the channel's Faulted event and closes the current connector. CloseCommunicator
        /// aborts a faulted channel instead of closing it.
        /// </summary>
        private void CommunicationObjectOnFaulted(object sender, EventArgs args)
        {
            logger.DebugFormat("Ошибка соединения. Канал будет закрыт");
            CloseCommunicator();
        }

        /// <summary>
        /// Typed service proxy of the current connector; it throws if no connector has ever been
        /// assigned.
        /// </summary>
        protected T Client
        {
            get { return CommunicationObject.Client; }
        }

        private WcfClientBase<T> communicationObject;

        /// <summary>
        /// Reports Closed when no connector exists, so "never opened" is treated like "closed",
        /// including by CloseCommunicator.
        /// </summary>
        public CommunicationState ChanelState
        {
            get
            {
                WcfClientBase<T> o = CommunicationObject;
                return o != null ? o.State : CommunicationState.Closed;
            }
        }

        /// <summary>
        /// A non-empty DnsIdentity sets the DNS identity that WCF expects the service to present,
        /// for example when the certificate name differs from the host in the Uri.
        /// </summary>
        private static EndpointAddress BuildEnpoint(Address address)
        {
            return !string.IsNullOrEmpty(address.DnsIdentity) ? new EndpointAddress(address.Uri, EndpointIdentity.CreateDnsIdentity(address.DnsIdentity)) : new EndpointAddress(address.Uri);
        }

        /// <summary>
        /// Does nothing when there is no connector or it is already Closed. A Faulted channel is
        /// aborted because closing it would throw. If Close fails with a communication or timeout
        /// error, the channel is also aborted, while other exceptions are logged with the starting
        /// state and swallowed. The connector reference is kept, not cleared.
        /// </summary>
        public void CloseCommunicator()
        {
            WcfClientBase<T> communicator = CommunicationObject;
            CommunicationState state = ChanelState;
                
            if (state == CommunicationState.Closed) return;

            try
            {
                if (CommunicationObject.State != CommunicationState.Faulted)
                    communicator.Close();
                else
                    communicator.Abort();
            }
            catch (CommunicationException)
            {
                communicator.Abort();
            }
            catch (TimeoutException)
            {
                communicator.Abort();
            }
            catch (Exception ex)
            {
                logger.DebugFormat("Initial state = {0}", state);
                logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Setting a timeout stores it for future connectors and updates the binding of the current
        /// connector, if there is one.
        /// </summary>
        public TimeSpan OpenTimeout
        {
            get { return openTimeout; }

            set
            {
                openTimeout = value;
                UpdateTimeout(binding => binding.OpenTimeout = value);
            }
        }

        public TimeSpan SendTimeout
        {
            get { return sendTimeout; }

            set
            {
                sendTimeout = value;
                UpdateTimeout(binding => binding.SendTimeout = value);
            }
        }

        /// <summary>
        /// The operation timeout lives on the context channel, not on the binding, so it is set
        /// there directly instead of through UpdateTimeout.
        /// </summary>
        public TimeSpan OperationTimeout
        {
            get { return operationTimeout; }

            set
            {
                operationTimeout = value;

                if (CommunicationObject != null && CommunicationObject.ContextChannel != null)
                    CommunicationObject.ContextChannel.OperationTimeout = value;
            }
        }

        public TimeSpan CloseTimeout
        {
            get { return closeTimeout; }

            set
            {
                closeTimeout = value;
                UpdateTimeout(binding => binding.CloseTimeout = value);
            }
        }

        /// <summary>
        /// The parameter is a Func only because an assignment expression yields a value; the
        /// returned TimeSpan is ignored. Nothing happens when there is no connector or no endpoint
        /// binding.
        /// </summary>
        private void UpdateTimeout(Func<Binding, TimeSpan> action)
        {
            WcfClientBase<T> communicator = CommunicationObject;

            if (action != null && communicator != null)
            {
                if (communicator.Endpoint != null && communicator.Endpoint.Binding != null)
                    action.Invoke(communicator.Endpoint.Binding);
            }
        }

        private TimeSpan openTimeout;
        private TimeSpan sendTimeout;
        private TimeSpan operationTimeout;
        private TimeSpan closeTimeout;

        /// <summary>
        /// Only raises Disposed. It does not close the channel, which has to be closed separately
        /// with CloseCommunicator.
        /// </summary>
        public void Dispose()
        {
            OnDisposed();
        }

        public event EventHandler Disposed;

        private void OnDisposed()
        {
            EventHandler handler = Disposed;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Finalization also calls Dispose, so Disposed handlers can run on the finalizer thread as
        /// well, even after an explicit Dispose.
        /// </summary>
        ~MultiAddressClientBase()
        {
            Dispose();
        }
    }
}
