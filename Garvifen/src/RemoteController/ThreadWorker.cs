/*
 * Runs a stored action on the calling thread, then raises ThreadDone; an exception from the action
 * skips the event.
 */
using System;

namespace RemoteController
{
    public class ThreadWorker
    {
        private readonly Action task;

        public ThreadWorker(Action work)
        {
            task = work;
        }

        public event EventHandler ThreadDone;

        public void Run()
        {
            task();
            ThreadDone?.Invoke(this, EventArgs.Empty);
        }
    }
}
