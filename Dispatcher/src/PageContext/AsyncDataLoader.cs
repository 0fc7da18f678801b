/*
 * Runs a load on a worker thread and hands its result to a callback on the thread that scheduled
 * it (the UI thread for a page), so a slow database query does not hold up the screen. A failed
 * load is logged and the callback is not called.
 */
using System;
using System.Threading;
using log4net;

namespace Dispatcher.PageContext
{
    public class AsyncDataLoader
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AsyncDataLoader));

        public void SheduleWork<T>(Func<T> work, Action<T> callback)
        {
            var context = SynchronizationContext.Current;
            ThreadPool.QueueUserWorkItem(state =>
            {
                T result;
                try
                {
                    result = work();
                }
                catch (Exception e)
                {
                    Logger.Error("Ошибка загрузки данных", e);
                    return;
                }

                if (context != null)
                    context.Post(o => callback(result), null);
                else
                    callback(result);
            });
        }
    }
}
