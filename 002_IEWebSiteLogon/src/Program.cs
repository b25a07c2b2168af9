/*
 * Starts a Windows Forms application that allows one copy per session. It sets up logging and
 * quits early when another process of the same name runs in the same session. It then hooks
 * logging for unhandled exceptions and a fallback assembly resolver, and runs the message loop on
 * the shared IEWLOForm instance. The data-contract classes below receive the JSON whitelist: a
 * root holds a list of website entries, and each entry has three field descriptors.
 */
using IEWebSiteLogon.Properties;
using IEWebSiteLogon.UI;
using SHDocVw;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace IEWebSiteLogon
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Logging is set up first because the instance check below already writes trace lines.
            SyraRia.Util.LogFile.Setup();
            if (AppInstanceExist())
            {
                SyraRia.Util.LogFile.LogLine(SyraRia.Util.LogFile.LogLevel.LogLevel_Trace, "IEWLO instance has been started up. Exit this process.");
                Application.Exit();
                return;
            }
            // Both exception handlers are attached before the form is created in the Run call, so
            // failures while it is built are logged too. With a ThreadException handler attached,
            // UI-thread exceptions come here instead of the default error dialog, and the message
            // loop keeps running.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            SyraRia.Util.LogFile.LogLine(SyraRia.Util.LogFile.LogLevel.LogLevel_Trace, "IEWLO Starts up.");
            Application.Run(IEWLOForm.Instance);
        }

        static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            SyraRia.Util.LogFile.LogLine(SyraRia.Util.LogFile.LogLevel.LogLevel_Trace, "Assembly load Exception: " + args.Name);

            System.Reflection.Assembly oAssembly = null, mainAssembly;
            string strTempAssemblyPath = "";
            mainAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            System.Reflection.AssemblyName[] arrReferencedAssmblies = mainAssembly.GetReferencedAssemblies();
            foreach (System.Reflection.AssemblyName assemblyName in arrReferencedAssmblies)
            {
                SyraRia.Util.LogFile.LogLine(SyraRia.Util.LogFile.LogLevel.LogLevel_Trace, "Assembly Info: " + assemblyName);
                // Only the text before the first comma is compared on each side, so versions and
                // public keys are ignored.
                if (assemblyName.FullName.Substring(0, assemblyName.FullName.IndexOf(",")) == args.Name.Split(',')[0])
                {
                    strTempAssemblyPath = mainAssembly.Location;
                    int intIndex = strTempAssemblyPath.LastIndexOf('\\');
                    // Remove keeps everything up to and including the last backslash, leaving the
                    // folder with its trailing separator.
                    strTempAssemblyPath = strTempAssemblyPath.Remove(intIndex + 1);
                    strTempAssemblyPath = strTempAssemblyPath + args.Name.Split(',')[0] + ".dll";
                }
            }
            try
            {
                SyraRia.Util.LogFile.LogLine(SyraRia.Util.LogFile.LogLevel.LogLevel_Trace, "Try load dll one more time: " + strTempAssemblyPath);
                if (strTempAssemblyPath != "")
                {
                    oAssembly = System.Reflection.Assembly.LoadFrom(strTempAssemblyPath);
                }
                else
                {
                    oAssembly = null;
                }
            }
            catch (Exception ex)
            {
                SyraRia.Util.LogFile.LogLine(SyraRia.Util.LogFile.LogLevel.LogLevel_Trace, ex.Message);
            }
            return oAssembly;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // An exception that ends the process is logged as fatal and any other as an error;
            // ToString includes the type and stack trace.
            SyraRia.Util.LogFile.LogLevel logLevel = e.IsTerminating ? SyraRia.Util.LogFile.LogLevel.LogLevel_Fatal : SyraRia.Util.LogFile.LogLevel.LogLevel_Error;
            SyraRia.Util.LogFile.LogLine(logLevel, e.ExceptionObject.ToString());
        }

        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            SyraRia.Util.LogFile.LogLine(SyraRia.Util.LogFile.LogLevel.LogLevel_Error, e.Exception.Message);
        }

        /// <summary>
        /// Returns true only if another process with the same name runs in the current session;
        /// copies in other sessions do not count. With the current PID 100 in session 1, PID 300 in
        /// session 1 makes it true, while PID 200 in session 2 alone gives false.
        /// </summary>
        public static bool AppInstanceExist()
        {
            Process currentProcess = Process.GetCurrentProcess();
            String prcessPath = currentProcess.MainModule.FileName;
            Process[] processes = Process.GetProcessesByName(currentProcess.ProcessName);
            String logMsg = string.Format("currentProcess PID: {0}  SessionID: {1}", currentProcess.Id, currentProcess.SessionId);
            SyraRia.Util.LogFile.LogLine(SyraRia.Util.LogFile.LogLevel.LogLevel_Trace, logMsg);
            foreach (Process p in processes)
            {
                logMsg = string.Format("PID: {0}  SessionID: {1}", p.Id, p.SessionId);
                SyraRia.Util.LogFile.LogLine(SyraRia.Util.LogFile.LogLevel.LogLevel_Trace, logMsg);
            }
            // The name lookup includes the current process, so a count of 1 means no other copy.
            if (processes.Count() > 1)
            {
                for (int i = processes.Count() - 1; i >= 0; --i)
                {
                    if (processes[i].Id != currentProcess.Id || processes[i].SessionId != currentProcess.SessionId)
                    {
                        if (processes[i].SessionId == currentProcess.SessionId)
                        {
                            SyraRia.Util.LogFile.LogLine(SyraRia.Util.LogFile.LogLevel.LogLevel_Trace, "return true");
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return false;
            }
            
        }
    }

    /// <summary>
    /// The DataMember names are the JSON keys that DataContractJsonSerializer expects, so changing
    /// a Name changes the file format.
    /// </summary>
    [DataContract]
    public class ConfigRootObject
    {
        [DataMember(Name = "Version")]
        public String Version { get; set; }
        [DataMember(Name = "UpdateTime")]
        public String UpdateTime { get; set; }
        [DataMember(Name = "WebsiteList")]
        public List<WebsiteObject> WebsiteList { get; set; }
    }
    /// <summary>
    /// ConfigMgr.GetWebsiteObjectByURL compares Domain with the host or its parent domains, and
    /// uses URL as a case-insensitive regular expression.
    /// </summary>
    [DataContract]
    public class WebsiteObject
    {
        [DataMember(Name = "Domain")]
        public String Domain { get; set; }
        [DataMember(Name = "URL")]
        public String URL { get; set; }
        [DataMember(Name = "IsAutoLogin")]
        public bool IsAutoLogin { get; set; }
        [DataMember(Name = "IsRefreshOnLoginFailed")]
        public bool IsRefreshOnLoginFailed { get; set; }
        [DataMember(Name = "Username")]
        public FieldObject Username { get; set; }
        [DataMember(Name = "Password")]
        public FieldObject Password { get; set; }
        [DataMember(Name = "Submit")]
        public FieldObject Submit { get; set; }
    }
    [DataContract]
    public class FieldObject
    {
        [DataMember(Name = "Type")]
        public String Type { get; set; }
        [DataMember(Name = "Content")]
        public ContentObject Content { get; set; }
    }
    [DataContract]
    public class ContentObject
    {
        [DataMember(Name = "Value")]
        public String Value { get; set; }
        [DataMember(Name = "Index")]
        public int Index { get; set; }
    }

    /// <summary>
    /// Groups COM references to one HTML form and three input elements so they can be passed
    /// together.
    /// </summary>
    public class OTPPageElements
    {
        public mshtml.IHTMLFormElement FormElement { get; set; }
        public mshtml.IHTMLInputElement CIDElement { get; set; }
        public mshtml.IHTMLInputElement OTP1Element { get; set; }
        public mshtml.IHTMLInputElement OTP2Element { get; set; }
    }

}
