/*
 * Event data for a service update. NeedFullUpdate is false unless the raiser passes true.
 */
using System;

namespace Interfaces.Event
{
    public class ServiceUpdateEventArgs : EventArgs
    {
        public ServiceUpdateEventArgs(bool needUpdate = false)
        {
            NeedFullUpdate = needUpdate;
        }

        public bool NeedFullUpdate { get; private set; }
    }
}
