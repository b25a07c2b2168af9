using System;
using System.Diagnostics;
using System.IO;
using IEWebSiteLogon;
using Microsoft.Win32;
using SHDocVw;
using Xunit;

public class StartTests
{
    // Mono names another process after its runtime binary, so the agent runs on a copy of the
    // runtime named like the program, as Windows names the process after the program.
    static readonly string Runtime = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "IEWebSiteLogon");

    static Process StartAgentProcess()
    {
        if (!File.Exists(Runtime))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Runtime));
            File.Copy("/usr/bin/mono-sgen", Runtime);
        }
        ProcessStartInfo info = new ProcessStartInfo(Runtime, "IEWebSiteLogon.exe");
        info.WorkingDirectory = Agent.Bin;
        info.UseShellExecute = false;
        return Process.Start(info);
    }

    [Fact]
    public void MainRunsOneInstancePerSessionAndWritesItsLog()
    {
        Assert.Contains("IEWLO Starts up.", Agent.Log());
        Assert.Contains("WebSiteLogonMgr() constructed.", Agent.Log());

        Process first = StartAgentProcess();
        try
        {
            Assert.False(first.WaitForExit(3000));
            Process second = StartAgentProcess();
            Assert.True(second.WaitForExit(20000));
            Assert.False(first.HasExited);
        }
        finally
        {
            first.Kill();
        }
    }

    [Fact]
    public void ANewWindowIsFollowedAndAClosedOneDroppedWithItsPlacementRecorded()
    {
        InternetExplorer ie = Agent.Open("https://www.shop-test.com/");
        Assert.True(Agent.WaitFor(() => Agent.Log().Contains("Injected IE process (" + ie.FullName + ") window: https://www.shop-test.com/")));

        RegistryKey main = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\Main");
        byte[] placement = (byte[])main.GetValue("Window_Placement");
        placement[8] = 3;
        Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main").SetValue("Window_Placement", placement, RegistryValueKind.Binary);

        Agent.Close(ie);
        Assert.True(Agent.WaitFor(() => !Agent.UI(() => WebSiteLogonMgr._ieExplorerStatck.ContainsKey(ie))));
        Assert.Contains("Finish RecordIERect", Agent.Log());
        // The stand-in's window is not full size, so its placement is recorded as normal.
        Assert.Equal(1, ((byte[])main.GetValue("Window_Placement"))[8]);
    }
}
