/*
 * Writes timestamped lines to a per-assembly log file. Its folder, minimum level and on/off switch
 * come from LogConfigure.xml beside the executing assembly. Setup must run first: it loads the
 * settings through LoadSettingsFromXML, creates the folder and an unused file, and sets _logFile,
 * which every LogLine overload needs before it writes. Each LogLine call opens the file in append
 * mode, writes, and closes it again. A line is written only when its level is at or above the
 * configured level and no higher than LogLevel_Fatal.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Management;
using System.Xml;

namespace SyraRia.Util
{
    public class LogFile
    {
        /// <summary>
        /// Ordered by severity; LogLine filters by comparing this numeric order, so inserting a
        /// member shifts which levels pass.
        /// </summary>
        public enum LogLevel
        {
            LogLevel_Information,
            LogLevel_Trace,
            LogLevel_Warn,
            LogLevel_Error,
            LogLevel_Fatal
        }

        /// <summary>
        /// Null until Setup succeeds and reset to null when Setup fails; every LogLine overload
        /// writes nothing while it is null.
        /// </summary>
        static private FileInfo _logFile = null;
        /// <summary>
        /// Minimum level written, set by LoadSettingsFromXML; it is Trace when the setting is
        /// absent or unrecognized.
        /// </summary>
        static private LogLevel _logLevel;
        /// <summary>
        /// Set only by LoadSettingsFromXML; Setup creates a file only when it is true.
        /// </summary>
        static private bool _logEnabled = false;

        static public void Setup()
        {
            bool noException = false;
            try
            {
                // The configuration is read from the folder of the executing assembly, not from
                // the working directory.
                string tmpFolderName = LoadSettingsFromXML(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\LogConfigure.xml");
                if (_logEnabled)
                {
                    //create temp folder
                    Directory.CreateDirectory(tmpFolderName);

                    // The file name comes from the assembly name, and a numeric suffix counts up
                    // until a free name is found. For an assembly Foo.dll whose log folder already
                    // holds Foo.log and Foo_1.log, the loop tries Foo_1.log and settles on
                    // Foo_2.log.
                    string logFileName = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
                    _logFile = new FileInfo(tmpFolderName + logFileName + ".log");
                    int index = 0;
                    while (_logFile.Exists)
                    {
                        index++;
                        string name = string.Format("{0}_{1}{2}", tmpFolderName + logFileName, index.ToString(), ".log");
                        _logFile = new FileInfo(name);

                    }
                    // Creating the empty file at once claims the name, so a later Setup using the
                    // same folder picks the next suffix.
                    StreamWriter writer = _logFile.CreateText();
                    writer.Close();

                    noException = true;
                }
            }
            catch (Exception e)
            {
                // noException is set only after the file is created, so an exception anywhere in
                // setup arrives here with it false and turns logging off.
                if (noException == false)
                {
                    //error occured so disable the logging 
                    //it should not throw any exception when writing to log file is enabled on production
                    _logFile = null;
                }
            }

            // Runs even when logging is off, but writes only when a file was set up and Trace
            // passes the configured level.
            LogLine(LogLevel.LogLevel_Trace, Environment.OSVersion.ToString());
        }


        /// <summary>
        /// Every label is five characters, with Warn padded by a space, so the level column lines
        /// up in the log. Values outside the enum fall to Trace.
        /// </summary>
        public static string ConvertLogLevelToString(LogLevel logLevel)
        {
            string levelString = "";
            switch (logLevel)
            {
                case LogLevel.LogLevel_Error:
                    levelString = "Error";
                    break;
                case LogLevel.LogLevel_Fatal:
                    levelString = "Fatal";
                    break;
                case LogLevel.LogLevel_Trace:
                    levelString = "Trace";
                    break;
                case LogLevel.LogLevel_Warn:
                    levelString = "Warn ";
                    break;
                case LogLevel.LogLevel_Information:
                    levelString = "Trace";
                    break;
                default:
                    levelString = "Trace";
                    break;
            }



            return levelString;
        }

        /// <summary>
        /// Example: with _logLevel at Warn, a Trace line is dropped because Trace comes before
        /// Warn, while Error and Fatal lines are written. The file is opened with read and write
        /// sharing, so others may hold it open while this appends.
        /// </summary>
        public static void LogLine(LogLevel logLevel, string line)
        {
            if ((_logFile != null) && (logLevel >= _logLevel) && (logLevel <= LogLevel.LogLevel_Fatal))
            {
                using (FileStream fs = _logFile.Open(FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {

                    StreamWriter writer = new StreamWriter(fs);
                    string log = string.Format("{0} : {1} : {2}", DateTime.Now.ToString("MM/dd/yyyy h:mm:ss:ff"), ConvertLogLevelToString(logLevel), line);
                    writer.WriteLine(log);

                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Joins function and line with a space; the _logFile check happens in the two-argument
        /// overload it calls.
        /// </summary>
        public static void LogLine(LogLevel logLevel, string function, string line)
        {
            if ((logLevel >= _logLevel) && (logLevel <= LogLevel.LogLevel_Fatal))
            {
                string logLine = string.Format("{0} {1}", function, line);
                LogLine(logLevel, logLine);
            }
        }
        /// <summary>
        /// Writes the message line, then the name of the throwing method when known. If the
        /// exception wraps no other, its own stack follows; otherwise there is one line per inner
        /// exception, indented two spaces per depth, and then the innermost one's stack. Example: e
        /// wrapping A wrapping B gives A at two spaces, B at four, then B's call stack at four
        /// spaces; e's own stack is not written.
        /// </summary>
        public static void LogLine(LogLevel logLevel, string function, string text, Exception e)
        {
            if (_logFile != null && logLevel >= _logLevel && logLevel <= LogLevel.LogLevel_Fatal)
            {
                using (FileStream fs = _logFile.Open(FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    StreamWriter writer = new StreamWriter(fs);
                    string formattedLog = String.Format("{0} : {1} : {2} {3} - {4}",
                                                    DateTime.Now.ToString("MM/dd/yyyy h:mm:ss:ff"),
                                                    ConvertLogLevelToString(logLevel),
                                                    function,
                                                    text,
                                                    e.Message);
                    writer.WriteLine(formattedLog);

                    Exception inner = e.InnerException;
                    int index = 0;
                    if (e.TargetSite != null)
                    {
                        string logStr = string.Format("IsCurrentUserEnrolled Name: {0}", e.TargetSite.Name);
                        writer.WriteLine(logStr);
                    }
                    if (inner == null)
                    {
                        string logStr = string.Format("Call Stack: {0}", e.StackTrace);
                        writer.WriteLine(logStr);
                    }
                    else
                    {
                        do
                        {
                            index++;
                            StringBuilder sb = new StringBuilder();
                            sb.Append(' ', index * 2);
                            string logStr = string.Format("{0}Inner Exception: {1}", sb, inner.Message);
                            writer.WriteLine(logStr);
                            Exception current = inner;
                            inner = inner.InnerException;
                            if (inner == null)
                            {
                                logStr = string.Format("{0}Call Stack: {1}", sb, current.StackTrace);
                                writer.WriteLine(logStr);
                            }
                        }
                        while (inner != null);
                    }

                    writer.Close();
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Resets to defaults first: disabled, Trace level, and the SyraRia folder under common
        /// application data. Any read error, such as a missing file, element or attribute, is
        /// swallowed and keeps whatever was already set. A missing loglevel attribute, for example,
        /// leaves logging enabled with the default folder and no day subfolder.
        /// </summary>
        public static string LoadSettingsFromXML(string xmlFileName)
        {

            _logEnabled = false;
            _logLevel = LogLevel.LogLevel_Trace;
            string tmpFolderName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\SyraRia\\";
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                // Clearing the resolver keeps Load from fetching external DTDs or entities named
                // in the file.
                xmldoc.XmlResolver = null;
                xmldoc.Load(xmlFileName);
                XmlNode node = xmldoc.SelectSingleNode("TSLog");
                // An enable attribute of exactly 1 on the TSLog root turns logging on; any other
                // value keeps it off and skips reading the level and path.
                if (node.Attributes["enable"].InnerText == "1")
                {
                    _logEnabled = true;
                    node = xmldoc.SelectSingleNode("TSLog/log");
                    // Values 0 to 4 map to the enum members in order; any other value keeps Trace.
                    string logLevel = node.Attributes["loglevel"].InnerText;
                    if (logLevel == "0")
                    {
                        _logLevel = LogLevel.LogLevel_Information;
                    }
                    else if (logLevel == "1")
                    {
                        _logLevel = LogLevel.LogLevel_Trace;
                    }
                    else if (logLevel == "2")
                    {
                        _logLevel = LogLevel.LogLevel_Warn;
                    }
                    else if (logLevel == "3")
                    {
                        _logLevel = LogLevel.LogLevel_Error;
                    }
                    else if (logLevel == "4")
                    {
                        _logLevel = LogLevel.LogLevel_Fatal;
                    }



                    string strTmpFolderName = node.Attributes["filepath"].InnerText;
                    // A leading placeholder is replaced by the matching system folder, and any
                    // other path is used as written. $(COMMON_DOCUMENTS) maps to
                    // SpecialFolder.Personal, the current user's documents folder.
                    if (strTmpFolderName.StartsWith("$(COMMON_APPDATA)"))
                    {
                        tmpFolderName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                        strTmpFolderName = strTmpFolderName.Replace("$(COMMON_APPDATA)", tmpFolderName);
                    }
                    else if (strTmpFolderName.StartsWith("$(PROGRAM_FILES_COMMON)"))
                    {
                        tmpFolderName = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
                        strTmpFolderName = strTmpFolderName.Replace("$(PROGRAM_FILES_COMMON)", tmpFolderName);

                    }
                    else if (strTmpFolderName.StartsWith("$(LOCAL_APPDATA)"))
                    {
                        tmpFolderName = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                        strTmpFolderName = strTmpFolderName.Replace("$(LOCAL_APPDATA)", tmpFolderName);
                    }
                    else if (strTmpFolderName.StartsWith("$(COMMON_DOCUMENTS)"))
                    {
                        tmpFolderName = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        strTmpFolderName = strTmpFolderName.Replace("$(COMMON_DOCUMENTS)", tmpFolderName);
                    }

                    tmpFolderName = strTmpFolderName;

                    // Setup appends the file name directly to this folder, so it must end with a
                    // backslash.
                    if (!tmpFolderName.EndsWith("\\"))
                        tmpFolderName = tmpFolderName + "\\";


                    // Adds a per-day subfolder named in yyyy-MM-dd form, so each day's runs log to
                    // a separate folder; for example, filepath $(LOCAL_APPDATA)\Logs becomes the
                    // local application data folder, then Logs, then that day's folder.
                    tmpFolderName = tmpFolderName + DateTime.Now.ToString("yyyy-MM-dd") + "\\";



                }

            }
            catch
            {
            }

            return tmpFolderName;
        }

    }
}
