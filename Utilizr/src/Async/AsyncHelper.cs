using System;
using System.Threading;
using System.Threading.Tasks;

namespace Utilizr.Async
{
    /// <summary>
    /// Runs work on its own thread. The returned IAsyncResult completes with the work, the callback
    /// then runs on that thread, and EndExecute gives the result or rethrows the failure.
    /// </summary>
    public static class AsyncHelper<T>
    {
        public static IAsyncResult BeginExecute(Func<T> func, AsyncCallback callback = null, bool isBackground = true)
        {
            var completion = new TaskCompletionSource<T>();
            var thread = new Thread(() =>
            {
                try
                {
                    completion.SetResult(func());
                }
                catch (Exception ex)
                {
                    completion.SetException(ex);
                }
                callback?.Invoke(completion.Task);
            })
            { IsBackground = isBackground };

            thread.Start();
            return completion.Task;
        }

        public static T EndExecute(IAsyncResult result)
        {
            return ((Task<T>)result).GetAwaiter().GetResult();
        }
    }

    public static class AsyncHelper
    {
        public static IAsyncResult BeginExecute(Action action, AsyncCallback callback = null, bool isBackground = true)
        {
            return AsyncHelper<object>.BeginExecute(() =>
            {
                action();
                return null;
            }, callback, isBackground);
        }
    }
}
