/*
 * Appends lines stamped with the local short date and time to a log file under the roaming
 * application data folder, creating the folder when it is missing. The first call in a process
 * also writes a startup line with the calling assembly's full name. Any exception is swallowed, so
 * logging cannot fail the caller.
 */
using System;
using System.IO;
using System.Reflection;

namespace Zaldaren.IEUpdater
{
    /// <summary>
    /// Logs debug messages to updater.log in the user's application data folder.
    /// </summary>
    public class ActivityLog
    {
        /// <summary>
        /// Process-wide flag, set once the log file has been opened, so the startup line is written
        /// only once per process.
        /// </summary>
        static private bool initialized = false;

        public static void LogActivity(string message)
        {
            try
            {
                string filepath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Zaldaren\IEUpdater";
                if (!Directory.Exists(filepath))
                {
                    Directory.CreateDirectory(filepath);
                }
                string filename = filepath + @"\updater.log";

                using (StreamWriter sw = File.AppendText(filename))
                {
                    string datevalue = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
                    if (!ActivityLog.initialized)
                    {
                        ActivityLog.initialized = true;
                        AssemblyName name = Assembly.GetCallingAssembly().GetName();
                        string startupText = datevalue + " " + String.Format("Starting {0}", name);
                        sw.WriteLine(startupText);
                    }
                    string logEntry = datevalue + " " + message;
                    sw.WriteLine(logEntry);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
