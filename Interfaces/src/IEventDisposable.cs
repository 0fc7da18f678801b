/*
 * A disposable that also announces its own disposal through a Disposed event.
 */
using System;

namespace Interfaces
{
    public interface IEventDisposable: IDisposable
    {
        event EventHandler Disposed;
    }
}
