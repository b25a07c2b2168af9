/*
 * Finds the local help page under the TBA_HOME folder read from HKLM. With a sensor connected it
 * tries the culture's Help folder and then the English one. Otherwise it tries Help_Desktop for
 * the culture, then Help for the culture, then English Help_Desktop, then English Help. It returns
 * empty when the key or value is missing or a Win32Exception occurs. The last candidate is
 * returned even when that file does not exist, so callers check File.Exists.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using SyraRia.Util;

namespace IEWebSiteLogon.Util
{
    public class WLOHelp
    {
        /// <summary>
        /// Get help file path now
        /// </summary>
        public static string GetHelpPath()
        {
            string path = String.Empty;
            try
            {
                //get help path from registry
                using (RegistryKey Key = Registry.LocalMachine.OpenSubKey(@"Software\RenviNia\SyraRia"))
                {
                    if (Key == null)
                    {
                        LogFile.LogLine(LogFile.LogLevel.LogLevel_Warn, "Software\\RenviNia\\SyraRia\\ register key not found!");
                        return String.Empty;
                    }

                    // Convert.ToString turns a missing (null) value into an empty string, so the
                    // check below handles both a missing and an empty value.
                    string tbaHomePath = Convert.ToString(Key.GetValue("TBA_HOME"));
                    if (String.IsNullOrEmpty(tbaHomePath))
                    {
                        LogFile.LogLine(LogFile.LogLevel.LogLevel_Warn, "Software\\RenviNia\\SyraRia\\TBA_HOME register value not found!");
                        return String.Empty;
                    }
                    //version with touch sensor
                    if (BioAdapter.SensorConnected)
                    {
                        // Paths are built by plain concatenation, so TBA_HOME must end with a path
                        // separator.
                        path = GetFilePathForCurrentCulture(tbaHomePath + @"Help\{0}_help\index.html");
                        //if file for current UI culture not exist, use English version
                        if (!File.Exists(path))
                            path = tbaHomePath + @"Help\en-US_help\index.html";
                    }
                    //version without touch sensor
                    else
                    {
                        path = GetFilePathForCurrentCulture(tbaHomePath + @"Help_Desktop\{0}_help\index.html");
                        //compatible for old version
                        if (!File.Exists(path))
                        {
                            path = GetFilePathForCurrentCulture(tbaHomePath + @"Help\{0}_help\index.html");
                        }
                        if (!File.Exists(path))
                        {
                            path = tbaHomePath + @"Help_Desktop\en-US_help\index.html";
                            if (!File.Exists(path))
                            {
                                path = tbaHomePath + @"Help\en-US_help\index.html";
                            }
                        }
                    }
                }


            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // Only Win32Exception is caught here; any other exception reaches the caller.
                path = String.Empty;
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, "MainMenu.MoreHelp_Click", "threw", ex);
            }
            return path;
        }
        /// <summary>
        /// Fills {0} with the current UI culture name, then its parent's name, then a fallback
        /// language. The fallback is the culture's neutral name, mapped to es for Galician, Basque
        /// and Catalan and to the full culture name for pt. Example: for ca-ES with neither a ca-ES
        /// nor a ca folder, strLanguage is ca, which maps to es. Whatever the last step builds is
        /// returned without a further existence check.
        /// </summary>
        private static string GetFilePathForCurrentCulture(string strFormat)
        {
            string path = string.Format(strFormat, CultureInfo.CurrentUICulture.Name);
            if (!File.Exists(path))
            {
                path = string.Format(strFormat, CultureInfo.CurrentUICulture.Parent.Name);
            }
            if (!File.Exists(path))
            {
                // A neutral culture is used as is; a specific culture falls back to its parent,
                // such as fr for fr-FR.
                string strLanguage = CultureInfo.CurrentUICulture.IsNeutralCulture ?
                    CultureInfo.CurrentUICulture.Name : CultureInfo.CurrentUICulture.Parent.Name;
                if (strLanguage.ToLower() == "gl" || strLanguage.ToLower() == "gl-es" ||
                    strLanguage.ToLower() == "eu" || strLanguage.ToLower() == "eu-es" ||
                    strLanguage.ToLower() == "ca" || strLanguage.ToLower() == "ca-es")
                {
                    strLanguage = "es";
                }
                else if (strLanguage.ToLower() == "pt")
                {
                    strLanguage = CultureInfo.CurrentUICulture.Name;
                }
                path = string.Format(strFormat, strLanguage);
            }
            return path;
        }
    }
}
