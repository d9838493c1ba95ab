/*
 * Creates marker files named prefix plus port in the settings directory. Each file is kept in a
 * static list so its stream, and with it the file, stays open.
 */
using System.Collections.Generic;
using System.IO;
using TordaZa.Profiler.Api;

namespace ObtaTro
{
    internal static class MarkerFiles
    {
        public static string IDE_PLUGIN_PREFIX = ".ynp_ide";

        private static List<MarkerFile> ourFiles = new List<MarkerFile>();

        public static MarkerFile createMarker(string prefix, int port)
        {
            try
            {
                // On failure, the error is logged and null is returned, so callers must allow for
                // null.
                MarkerFile file = new MarkerFile(Path.Combine(Constants.APP_SETTINGS_DIR, prefix + port));
                ourFiles.Add(file);
                return file;
            }
            catch (System.Exception e)
            {
                Logger.log(e);
                return null;
            }
        }
    }
}
