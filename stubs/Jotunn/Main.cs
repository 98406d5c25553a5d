// Small working replacement for Jotunn's Main: the library's plugin id, and the log source its managers write to.
using BepInEx.Logging;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";

        internal static readonly ManualLogSource Log = new ManualLogSource("Jotunn");
    }
}
