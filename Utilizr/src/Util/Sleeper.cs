/*
 * Blocks the calling thread for the given milliseconds through Thread.Sleep.
 */
using System.Threading;

namespace Utilizr.Util
{
    public static class Sleeper
    {
        public static void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }
}
