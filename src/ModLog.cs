namespace PeglinBalatroScore
{
    /// <summary>Info lines, silenced when logging is turned off. Errors keep their own level.</summary>
    internal static class ModLog
    {
        public static void Info(string message)
        {
            // Before the config entry exists, logging counts as on, so early lines still print.
            if (Plugin.EnableLogging == null || Plugin.EnableLogging.Value)
                Plugin.Log.LogInfo(message);
        }
    }
}
