using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BioLayerAdapter;
using IEWebSiteLogon;
using IEWebSiteLogon.UI;
using Microsoft.Win32;
using mshtml;
using SHDocVw;
using Xunit;

/// <summary>
/// A sign-in typed by the user: the agent finds its fields, offers to save it (enrolled user) or
/// to enroll (no finger), and fills the support site's issue report.
/// </summary>
public class SignUpTests
{
    // The agent logs this on its first scan of each page it sees loaded.
    const string Scanned = "IE window was refreshed by user.";

    /// <summary>
    /// Counts each occurrence of line in the whole log; gives 0 when there is none.
    /// </summary>
    static int Count(string line)
    {
        string log = Agent.Log();
        int n = 0;
        for (int i = log.IndexOf(line); i >= 0; i = log.IndexOf(line, i + 1))
            n++;
        return n;
    }

    /// <summary>Does the user's part, then waits until the agent has scanned the page it led to.</summary>
    static void Scan(Action user)
    {
        // Counted before the user acts, so a scan that had already run is not taken for the new
        // one.
        int n = Count(Scanned);
        user();
        Assert.True(Agent.WaitFor(() => Count(Scanned) > n));
    }

    /// <summary>
    /// Signs in on the page of the window: by a click on the submit button, by Enter in it, or by a
    /// form submit (IE raises onsubmit, then submits).
    /// </summary>
    static void SignIn(InternetExplorer ie, string user, string password, string how = "click")
    {
        Agent.TypeInto(ie, "user", user);
        Agent.TypeInto(ie, "pass", password);
        Scan(() => Agent.UI(() =>
        {
            IHTMLDocument3 doc = (IHTMLDocument3)ie.Document;
            // Made before the branch, because the enter and form paths pass it to fireEvent.
            object e = ((IHTMLDocument4)doc).createEventObject();
            if (how == "click")
            {
                doc.getElementById("go").click();
                return;
            }
            // fireEvent only runs the handlers and does not submit, so submit() follows on both
            // paths. For form, onsubmit is fired first because submit() does not raise it.
            if (how == "enter")
            {
                ((IHTMLEventObj)e).keyCode = 13;
                ((IHTMLElement3)doc.getElementById("go")).fireEvent("onkeydown", ref e);
            }
            else
                ((IHTMLElement3)doc.getElementById("signin")).fireEvent("onsubmit", ref e);
            ((IHTMLFormElement)doc.getElementById("signin")).submit();
        }));
    }

    static IHTMLElement Discovery(InternetExplorer ie, string id)
    {
        return Agent.InFrame(ie, "Renvinia_DiscoveryDialog_Frame", id);
    }

    static string Id(object element)
    {
        // An empty id for a field not found keeps four places, as in user,,idSIButton9,.
        return element == null ? "" : ((IHTMLElement)element).id;
    }

    /// <summary>
    /// twotext.html has no logon fields yet registers with code as the user name, so the type alone
    /// changes the result for that page.
    /// </summary>
    [Theory]
    [InlineData("https://login.live.com/login.html", TransactionType.TransactionType_Register, "user,,idSIButton9,")]
    [InlineData("https://login.live.com/password.html", TransactionType.TransactionType_Register, ",pass,idSIButton9,")]
    [InlineData("https://www.rules-test.com/common.html", TransactionType.TransactionType_Logon, "user,pass,go,signin")]
    [InlineData("https://www.rules-test.com/twopass.html", TransactionType.TransactionType_Register, null)]
    [InlineData("https://www.rules-test.com/twotext.html", TransactionType.TransactionType_Logon, null)]
    [InlineData("https://www.rules-test.com/twotext.html", TransactionType.TransactionType_Register, "code,pass,go,signin")]
    [InlineData("https://www.rules-test.com/frame.html", TransactionType.TransactionType_Register, "user,pass,go,signin")]
    // An icon button without text before the submit button.
    [InlineData("https://www.rules-test.com/iconbutton.html", TransactionType.TransactionType_Logon, "user,pass,go,signin")]
    // The live.com rules are not for a host that only contains live.com.
    [InlineData("https://www.signup-live.com/login.live.com/login.html", TransactionType.TransactionType_Register, null)]
    public void SignInFieldsAreFoundBySiteRuleOrCommonRuleInPageOrFrame(string url, TransactionType type, string found)
    {
        // user name, password, submit and form, by id; null when the page has no sign-in form.
        Assert.Equal(found, Agent.UI(() =>
        {
            // A new window for each case, quit in the finally even when parsing throws.
            InternetExplorer ie = new InternetExplorer();
            try
            {
                Agent.Go(ie, url);
                IHTMLInputElement user = null, password = null;
                IHTMLFormElement form = null;
                IHTMLElement submit = null;
                // False means no sign-in form for this type, which the data expect as null.
                if (!PageRW.ParseHTML(type, (IHTMLDocument2)ie.Document, ref user, ref password, ref form, ref submit))
                    return null;
                return string.Join(",", Id(user), Id(password), Id(submit), Id(form));
            }
            finally
            {
                ie.Quit();
            }
        }));
    }

    [Fact]
    public void ATwoPageSignInIsOfferedWithTheUserNameOfItsFirstPage()
    {
        // The sample's live.com rules: the user name on /login..., the password on /password...
        InternetExplorer ie = Agent.Open("https://login.live.com/login.html");
        try
        {
            Agent.TypeInto(ie, "user", "liv@example.com");
            // Each click waits for the scan of the page it leads to, so the user name is held
            // before the password page is seen.
            Scan(() => Agent.Click(Agent.Element(ie, "idSIButton9")));
            Agent.TypeInto(ie, "pass", "pw1");
            Scan(() => Agent.Click(Agent.Element(ie, "idSIButton9")));
            // The offer comes after the second page, with the name from the first.
            Agent.Click(Agent.Bar(ie, RegisterHtmlBar.HTML_ID_BUTTON_SAVE));

            // Single requires that exactly one profile is saved for the domain.
            var saved = BioAdapter.QueryProfileList("https://login.live.com/").Single();
            Assert.Equal("liv@example.com", saved.Account);
            Assert.Equal("pw1", saved.Password);
        }
        finally
        {
            Agent.Close(ie);
        }
    }

    [Theory]
    [InlineData("www.signup-click.com", "click", RegisterHtmlBar.HTML_ID_BUTTON_SAVE)]
    [InlineData("www.signup-enter.com", "enter", RegisterHtmlBar.HTML_ID_BUTTON_CLOSE)]
    [InlineData("www.signup-form.com", "form", RegisterHtmlBar.HTML_ID_BUTTON_NEVER)]
    public void ASignInIsOfferedForSavingOnTheNextPage(string host, string how, string button)
    {
        string url = "https://" + host + "/signin.html";
        InternetExplorer ie = Agent.Open(url);
        try
        {
            SignIn(ie, "eve", "pw1", how);
            Assert.NotNull(Agent.Bar(ie, button));
            Agent.Click(Agent.Bar(ie, button));
            Assert.Null(Agent.Bar(ie, button));

            var saved = BioAdapter.QueryProfileList(url);
            // Only Save stores eve; Close and Never store nothing.
            Assert.Equal(button == RegisterHtmlBar.HTML_ID_BUTTON_SAVE ? "eve pw1 " + url : "",
                string.Join("", saved.Select(p => p.Account + " " + p.Password + " " + p.FullAddr)));
            // Never turns sign-in off for the site, while the other buttons leave it on.
            Assert.Equal(button != RegisterHtmlBar.HTML_ID_BUTTON_NEVER, BioAdapter.IsWLOEnalbed(url));

            if (button == RegisterHtmlBar.HTML_ID_BUTTON_NEVER)
            {
                // The page is reloaded and scanned before signing in again, so the fields typed
                // into are the new page's.
                Scan(() => Agent.Go(ie, url));
                SignIn(ie, "eve", "pw1", how);
                Assert.Null(Agent.Bar(ie, RegisterHtmlBar.HTML_ID_BUTTON_SAVE));
            }
        }
        finally
        {
            Agent.Close(ie);
        }
    }

    [Fact]
    public void ASignInLeftForASiteWithASavedAccountBeforeTheOfferShowsGetsTheLoginBarThere()
    {
        string other = "https://www.shop-test.com/signin.html";
        // The other site has a saved account before the sign-in starts.
        BioAdapter.SetProfileList(other, new List<WEBProfile> { new WEBProfile("ann", "pw1", "", other) });
        InternetExplorer ie = Agent.Open("https://www.signup-leave.com/signin.html");
        try
        {
            Agent.TypeInto(ie, "user", "eve");
            Agent.TypeInto(ie, "pass", "pw1");
            // The user signs in and goes on to the other site before the agent's next scan.
            Agent.UI(() =>
            {
                Agent.Click(Agent.Element(ie, "go"));
                Agent.Go(ie, other);
            });
            Assert.True(Agent.WaitFor(() => Agent.Bar(ie, LoginHtmlBar.HTML_ID_DESCRIPTION) != null));
        }
        finally
        {
            Agent.Close(ie);
        }
    }

    [Fact]
    public void WithAlwaysRememberALaterSignInIsSavedWithoutTheBar()
    {
        InternetExplorer ie = Agent.Open("https://www.signup-always.com/signin.html");
        try
        {
            SignIn(ie, "ada", "pw1");
            // The check is ticked before saving, so the setting goes in with this save.
            Agent.Click(Agent.Bar(ie, RegisterHtmlBar.HTML_ID_CHECK_ALWAYS));
            Agent.Click(Agent.Bar(ie, RegisterHtmlBar.HTML_ID_BUTTON_SAVE));

            Scan(() => Agent.Go(ie, "https://www.signup-after.com/signin.html"));
            SignIn(ie, "bob", "pw2");
            // The second site's sign-in is saved with no bar shown.
            Assert.Null(Agent.Bar(ie, RegisterHtmlBar.HTML_ID_BUTTON_SAVE));
            Assert.Equal("bob", BioAdapter.QueryProfileList("https://www.signup-after.com/").Single().Account);
        }
        finally
        {
            // A setting of the layer that lasts for the run.
            BioAdapter.AlwaysRemberWLOPassword = false;
            Agent.Close(ie);
        }
    }

    [Fact]
    public void TheFirstSyncIDIsStoredAndALaterOneRefused()
    {
        // Depends on no earlier SetSyncID in the run: the first call stores and any later one is
        // refused.
        Assert.True(BioAdapter.SetSyncID("ann", "pw1"));
        Assert.False(BioAdapter.SetSyncID("bob", "pw2"));
    }

    [Fact]
    public void AUserWithoutAFingerIsOfferedEnrollment()
    {
        string fingers = Environment.GetEnvironmentVariable("BIOLAYER_ENROLLED_FINGERS");
        string url = "https://www.signup-disco.com/signin.html", args = Agent.Home + "Splash.args.txt";
        // No enrolled finger, so enrollment is offered; the finally restores the old value.
        Environment.SetEnvironmentVariable("BIOLAYER_ENROLLED_FINGERS", "");
        // Deleted first so the wait below sees only the file written after this Get started.
        File.Delete(args);
        InternetExplorer ie = Agent.Open(url);
        try
        {
            SignIn(ie, "dan", "open sesame");
            Agent.Click(Discovery(ie, DiscoveryHtmlDialog.HTML_ID_BUTTON_GetStarted));
            Assert.Null(Discovery(ie, DiscoveryHtmlDialog.HTML_ID_BUTTON_GetStarted));
            // Waits for all four lines, as the file may be seen part-written.
            Assert.True(Agent.WaitFor(() => File.Exists(args) && File.ReadAllLines(args).Length == 4));
            // The password comes on Splash's standard input, after its arguments, not among them.
            Assert.Equal(new[] { "dan", url, ie.HWND.ToString(), "open sesame" }, File.ReadAllLines(args));

            // Get started brought the agent's window to the front.
            Agent.UI(() => ie.BringToFront());
            Scan(() => Agent.Go(ie, url));
            SignIn(ie, "dan", "pw2");
            Agent.Click(Discovery(ie, DiscoveryHtmlDialog.HTML_ID_BUTTON_CLOSE));
            Assert.Null(Discovery(ie, DiscoveryHtmlDialog.HTML_ID_BUTTON_CLOSE));

            // Last: the layer cannot take a remind-later back for the rest of the run.
            Scan(() => Agent.Go(ie, url));
            SignIn(ie, "dan", "pw3");
            IHTMLElement delay = Discovery(ie, DiscoveryHtmlDialog.HTML_ID_SELECT_DELAY);
            Agent.UI(() =>
            {
                // Setting selectedIndex from script raises no onchange, so the event is fired by
                // hand.
                object e = ((IHTMLDocument4)ie.Document).createEventObject();
                ((IHTMLSelectElement)delay).selectedIndex = 2;
                ((IHTMLElement3)delay).fireEvent("onchange", ref e);
            });
            Assert.Null(Discovery(ie, DiscoveryHtmlDialog.HTML_ID_SELECT_DELAY));
            Assert.True(BioAdapter.DiscoverySuppressed);
        }
        finally
        {
            Environment.SetEnvironmentVariable("BIOLAYER_ENROLLED_FINGERS", fingers);
            Agent.Close(ie);
        }
    }

    [Fact]
    public void EveryFieldOfTheIssueReportIsFilledAndItsURLEmptied()
    {
        InternetExplorer ie = Agent.Open("http://support.renvinia.com/a/SyraRiaIssueReport.aspx");
        Func<string, string> value = id => Agent.UI(() => ((IHTMLInputElement)Agent.Element(ie, id)).value);
        try
        {
            // The URL field, last in the form, is emptied once the scan has gone through the rest.
            Assert.True(Agent.WaitFor(() => value("u") == ""));
            Assert.Equal("Fingerprint sensor stand-in", value("st"));
            Assert.Equal(CultureInfo.CurrentCulture.NativeName, value("l"));
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$", value("d"));
            Assert.Equal(Agent.InstalledVersion, value("v"));
            Assert.Equal("1.0.0.1", value("dv"));
            // The browser field is IE/ plus the version under this registry key.
            Assert.Equal("IE/" + Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Internet Explorer").GetValue("Version"), value("b"));
            // Environment.Is64BitOperatingSystem is also what the WMI searcher here gives as
            // AddressWidth.
            Assert.EndsWith(" " + (Environment.Is64BitOperatingSystem ? 64 : 32) + "bit", value("os"));
        }
        finally
        {
            Agent.Close(ie);
        }
    }

    [Fact]
    public void HelpOnTheBarOpensTheHelpPageInANewTab()
    {
        InternetExplorer ie = Agent.Open("https://www.signup-help.com/signin.html");
        InternetExplorer help = null;
        try
        {
            SignIn(ie, "hal", "pw1");
            Agent.Click(Agent.Bar(ie, RegisterHtmlBar.HTML_ID_BUTTON_HELP));
            // The help tab is taken to be the last shell window, and it must not be ie itself.
            help = new ShellWindowsClass().Cast<InternetExplorer>().Last();
            Assert.NotEqual(ie.HWND, help.HWND);
            Assert.Equal(new Uri(Agent.Home + "Help/en-US_help/index.html").AbsoluteUri, Agent.Url(help));
        }
        finally
        {
            // help is closed only if it is a window other than ie, which is closed next anyway.
            if (help != null && help != ie)
                Agent.Close(help);
            Agent.Close(ie);
        }
    }
}
