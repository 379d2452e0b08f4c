using System;
using System.IO;
using System.Text;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Log of the checks made while a project file is read back (for example a face list that
    /// already held entries before the restore). Lines go to _projectfileguard.log in the temp
    /// folder, one per call, with the time and the current project file name.
    /// </summary>
    internal static class AmsProjectFileGuard
    {
        private static readonly object _logLock = new object();

        public static void Log(string msg)
        {
            try
            {
                string fileName = null;
                try
                {
                    fileName = Myglobals.TheFileName;
                }
                catch { }
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff zzz") +
                              " | file=" + (fileName ?? "(unknown)") +
                              " | " + msg + Environment.NewLine;
                lock (_logLock)
                {
                    File.AppendAllText(Path.Combine(Path.GetTempPath(), "_projectfileguard.log"), line, new UTF8Encoding(true));
                }
            }
            catch
            {
            }
        }
    }
}
