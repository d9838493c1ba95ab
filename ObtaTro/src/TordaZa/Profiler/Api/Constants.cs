using System;
using System.IO;

namespace TordaZa.Profiler.Api;

public static class Constants
{
    /// <summary>
    /// The settings directory in the user's home, where the config, the log and the marker files live.
    /// </summary>
    public static readonly string APP_SETTINGS_DIR = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), Properties.APP_SETTINGS_DIR_NAME);
}
