using System;
using System.Windows.Threading;

namespace Utilzr.WPF.Util
{
    public static class DispatcherExtensions
    {
        /// <summary>
        /// Runs the action now on the dispatcher's thread: directly when already on it, otherwise
        /// waiting for it there.
        /// </summary>
        public static void SafeInvoke(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }
    }
}
