/*
 * Static holder for a log file path: Initialize stores the given path, and DefaultInit sets it to
 * log.txt appended to StringHelper.Home.
 */
using System.IO;
using System.Collections.Generic;

namespace Rennovia 
{
    public class LogFile
    {
        #region Public Static Methods
        /// <summary>
        /// Sets the path of the log file.
        /// </summary>
        public static void Initialize(string Path)
        {
            path = Path;
        }

        public static void DefaultInit()
        {
            // No separator is inserted, so StringHelper.Home must end with one for the file to
            // land inside that folder.
            Initialize(StringHelper.Home + "log.txt");
        }

        static void CreateObjects()
        {
        }

        public static void WriteLine(string Line)
        {
        }

        public static void Write(string WriteString)
        {
        }

        public static void Dispose()
        {
        }
        #endregion
        #region Private Static Properties and Fields

        static TextWriter textWriter = null;
        static Stream textStream = null;
        static List<string> logList = null;
        static string path = "";


        #endregion
    }
}
