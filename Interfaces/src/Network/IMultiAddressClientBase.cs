/*
 * Client that holds several server addresses plus a reserve Uri, and reports each open attempt
 * through OnOpened or OnOpenFailed.
 */
using System;
using System.ServiceModel;
using Interfaces.Network;
using Interfaces.Network.Event;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.Network
{
	public interface IMultiAddressClientBase
	{
	    void Open();
        Address[] Addresses { get;}
        Uri Reserve { get;}
        /// <summary>
        /// Reports the WCF CommunicationState of the channel.
        /// </summary>
        CommunicationState ChanelState { get; }
        void CloseCommunicator();

        event EventHandler<NetworkAddressEventArgs> OnOpened;
        event EventHandler<NetworkAddressEventArgs> OnOpenFailed;
        
    }
}
