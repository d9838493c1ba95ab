/*
 * Appends timestamped lines to a log file under the settings directory, tagging each line with the
 * name of the first calling type outside Logger.
 */
using System;
using System.Diagnostics;
using System.IO;
using TordaZa.Profiler.Api;

namespace ObtaTro
{
    internal class Logger
    {
        /// <summary>
        /// Creates the log subdirectory before the first write, because AppendAllText does not
        /// create missing directories.
        /// </summary>
        static Logger()
        {
            DirectoryInfo dir = new DirectoryInfo(Constants.APP_SETTINGS_DIR);
            dir.CreateSubdirectory("log");
        }

        public static void log(Exception e)
        {
            log(e.GetType().FullName + ": " + e.Message + "\n" + e.StackTrace);
        }

        public static void log(string msg)
        {
            string text = "[TordaZa.VSPlugin.2025.3.151.0] " + DateTime.Now + " "+ getCallerName() + ": " + msg + "\n";
            File.AppendAllText(Constants.APP_SETTINGS_DIR + "\\log\\vs-plugin.log", text);
        }

        private static string getCallerName()
        {
            StackFrame[] frames = new StackTrace().GetFrames();
            if (frames != null)
            {
                // Starts at 1 to skip this method's own frame; the remaining Logger frames are
                // skipped by the type test.
                for (int i = 1; i < frames.Length; i++)
                {
                    var type = frames[i].GetMethod().ReflectedType;
                    if (type != null && type != typeof(Logger))
                    {
                        return type.Name;
                    }
                }
            }
            return "";
        }
    }
}
