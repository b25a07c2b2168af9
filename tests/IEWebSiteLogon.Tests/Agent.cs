using System;
using System.IO;
using System.Reflection;
using System.Threading;
using IEWebSiteLogon;
using Microsoft.Win32;
using mshtml;
using SHDocVw;
using SyraRia.Util;
using Xunit;

/// <summary>
/// Starts the agent once for the test run through Program.Main, on the stand-ins, and plays the
/// user's part at Internet Explorer on the agent's window thread, as IE would.
/// </summary>
public static class Agent
{
    public static readonly string Bin = Path.GetDirectoryName(typeof(Agent).Assembly.Location);
    public static readonly string Home = Path.Combine(Path.GetTempPath(), "iewlo-home-" + Guid.NewGuid().ToString("N")) + "/";
    public static readonly IEWLOForm Form;
    // The sample product folder's version (its config.json), as the installer records it.
    public const string InstalledVersion = "1.0";

    static Agent()
    {
        // TBA_HOME: the program's sample product folder, with the tests' OTP site list and sign-in
        // field rules.
        foreach (string file in Directory.GetFiles(Path.Combine(Bin, "TBA_HOME"), "*", SearchOption.AllDirectories))
        {
            string target = Home + file.Substring(Path.Combine(Bin, "TBA_HOME").Length + 1);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        File.Copy(Path.Combine(Bin, "TestData", "otp.json"), Home + "websitelogon@syraria.com/chrome/content/otp.json", true);
        File.Copy(Path.Combine(Bin, "TestData", "config.json"), Home + "websitelogon@syraria.com/chrome/content/config.json", true);
        Registry.LocalMachine.CreateSubKey(@"Software\RenviNia\SyraRia").SetValue("TBA_HOME", Home);
        Registry.LocalMachine.CreateSubKey(@"Software\Renvinia\SyraRia\VersionInfo").SetValue("InstalledVersion", InstalledVersion);
        Environment.SetEnvironmentVariable("IE_STANDIN_SITES", Path.Combine(Bin, "Sites"));
        Environment.SetEnvironmentVariable("BIOLAYER_SENSOR", "1");
        Environment.SetEnvironmentVariable("BIOLAYER_ENROLLED_FINGERS", "FINGER_RIGHT_INDEX");
        Environment.SetEnvironmentVariable("BIOLAYER_IDENTITY_ENROLLED", "1");
        Environment.SetEnvironmentVariable("BIOLAYER_IDENTITY_PASSWORD", "Secret1");
        Environment.SetEnvironmentVariable("BIOLAYER_VIP_CID", "VSST12345678");
        Environment.SetEnvironmentVariable("BIOLAYER_VIP_SECRET", "JBSWY3DPEHPK3PXP");

        MethodInfo main = typeof(IEWLOForm).Assembly.GetType("IEWebSiteLogon.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
        Thread ui = new Thread(() => main.Invoke(null, null));
        ui.SetApartmentState(ApartmentState.STA);
        ui.IsBackground = true;
        ui.Start();
        // The form is made on the agent's thread; wait for that one rather than touch Instance.
        FieldInfo instance = typeof(IEWLOForm).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);
        Assert.True(WaitFor(() => instance.GetValue(null) is IEWLOForm form && form.IsHandleCreated, 20000));
        Form = (IEWLOForm)instance.GetValue(null);
    }

    public static T UI<T>(Func<T> f)
    {
        return (T)Form.Invoke(f);
    }

    public static void UI(Action a)
    {
        Form.Invoke(a);
    }

    public static bool WaitFor(Func<bool> condition, int milliseconds = 8000)
    {
        DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
        while (DateTime.Now < end)
        {
            if (condition())
                return true;
            Thread.Sleep(50);
        }
        return condition();
    }

    /// <summary>Opens a window on the page and waits until the agent follows it.</summary>
    public static InternetExplorer Open(string url)
    {
        InternetExplorer ie = UI(() =>
        {
            InternetExplorer w = new InternetExplorer();
            Go(w, url);
            return w;
        });
        Assert.True(WaitFor(() => UI(() => WebSiteLogonMgr._ieExplorerStatck.ContainsKey(ie))));
        return ie;
    }

    /// <summary>Navigates the window, on the agent's thread.</summary>
    public static void Go(InternetExplorer ie, string url)
    {
        UI(() =>
        {
            object u = url, flags = 0, none = Type.Missing, frame = Type.Missing, post = Type.Missing;
            ie.Navigate2(ref u, ref flags, ref frame, ref post, ref none);
        });
    }

    public static string Url(InternetExplorer ie)
    {
        return UI(() => ((IHTMLDocument2)ie.Document).url);
    }

    public static IHTMLElement Element(InternetExplorer ie, string id)
    {
        return UI(() => ((IHTMLDocument3)ie.Document).getElementById(id));
    }

    /// <summary>
    /// An element inside the frame of a bar or dialog, or null. A frame loads after it is put in
    /// the page, as in IE, so a frame still empty is waited for.
    /// </summary>
    public static IHTMLElement InFrame(InternetExplorer ie, string frameId, string id)
    {
        IHTMLElement found = null;
        WaitFor(() => UI(() =>
        {
            found = null;
            IHTMLFrameBase2 frame = ((IHTMLDocument3)ie.Document).getElementById(frameId) as IHTMLFrameBase2;
            if (frame == null)
                return true;
            found = ((IHTMLDocument3)frame.contentWindow.document).getElementById(id);
            return frame.contentWindow.document.body.innerHTML != "";
        }));
        return found;
    }

    /// <summary>An element inside the bar's frame, or null.</summary>
    public static IHTMLElement Bar(InternetExplorer ie, string id)
    {
        return InFrame(ie, IEWebSiteLogon.UI.HtmlBarBase.HTML_ID_FRAME, id);
    }

    public static void TypeInto(InternetExplorer ie, string id, string text)
    {
        UI(() => { ((IHTMLInputElement)((IHTMLDocument3)ie.Document).getElementById(id)).value = text; });
    }

    public static void Click(IHTMLElement element)
    {
        UI(() => element.click());
    }

    public static void Close(InternetExplorer ie)
    {
        UI(() => ie.Quit());
    }

    /// <summary>What the agent has written to its log so far.</summary>
    public static string Log()
    {
        FileInfo log = (FileInfo)typeof(LogFile).GetField("_logFile", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        using (StreamReader reader = new StreamReader(new FileStream(log.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
        {
            return reader.ReadToEnd();
        }
    }
}
