/*
 * Keeps one process-wide XboxMediaCenter reference in a static field.
 */
using XBMCJsonRpcAsync;

namespace XBMCRemote7.Utilities
{
    public class CurrentXbmc
    {
        public static XboxMediaCenter XboxMediaCenter;
    }
}
