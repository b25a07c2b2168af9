using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using BioLayerAdapter;
using IEWebSiteLogon;
using IEWebSiteLogon.UI;
using mshtml;
using SHDocVw;
using Xunit;

public class OTPTests
{
    /// <summary>
    /// Secret is the default token secret, which Done restores after a test has set its own.
    /// </summary>
    const string Secret = "JBFHX9CSUMMI2IFV", Bar = HtmlBarBase.HTML_ID_FRAME, Timer = "Renvinia_VipTimerDialog_Frame";
    const string EbayOTP = "https://signin.ebay.com/ws/eBayISAPI.dll?co_partnerId=2&siteid=0&UsingSSL=1";

    // RFC 6238: HMAC-SHA1 of the 30 s step under the base32 secret, 6 digits.
    static string Totp(string secret, long step)
    {
        // Each character adds 5 bits, and a byte is taken whenever 8 are held: 16 characters give
        // 10 key bytes and 32 give 20, with leftover bits dropped. The secret must be upper case
        // without padding, as IndexOf gives -1 for any other character.
        List<byte> key = new List<byte>();
        int buffer = 0, bits = 0;
        foreach (char c in secret)
        {
            // The shift may push high bits out of the int, but only the low bits not yet emitted
            // are ever read.
            buffer = buffer << 5 | "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567".IndexOf(c);
            if ((bits += 5) >= 8)
                key.Add((byte)(buffer >> (bits -= 8)));
        }
        // The step goes in as an 8-byte big-endian counter. GetBytes follows machine order,
        // little-endian on x86 and x64, hence the reverse.
        byte[] h = new HMACSHA1(key.ToArray()).ComputeHash(BitConverter.GetBytes(step).Reverse().ToArray());
        // The low 4 bits of the last of the 20 hash bytes pick an offset from 0 to 15. Four bytes
        // from there are read big-endian, the sign bit is cleared, and the rest is taken modulo
        // 1,000,000 and padded, so 42 becomes "000042".
        return ((BitConverter.ToInt32(h.Skip(h[19] & 15).Take(4).Reverse().ToArray(), 0) & 0x7FFFFFFF) % 1000000).ToString("D6");
    }

    // The current step, after waiting for a fresh one when fewer than 10 s of it remain.
    static long FreshStep()
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // From second 20 of a 30 s step on, this waits for the next step, so a test has at least
        // 10 s before its expected codes go stale. At second 25 it waits about 5 s, within the 11
        // s limit.
        if (now % 30 >= 20)
            Assert.True(Agent.WaitFor(() => DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30 > now / 30, 11000));
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30;
    }

    // A window on a page of the site, whose domain has a saved profile, and a token with this
    // secret (each test its own, so no test meets another's used code).
    internal static InternetExplorer OpenSite(string url, string secret = Secret)
    {
        // Done puts the default back, so a test's own secret does not reach the next test.
        Environment.SetEnvironmentVariable("BIOLAYER_VIP_SECRET", secret);
        BioAdapter.SetProfileList(url, new List<WEBProfile> { new WEBProfile("ann", "pw1", "", url) });
        return Agent.Open(url);
    }

    internal static void Done(InternetExplorer ie)
    {
        Agent.Close(ie);
        Environment.SetEnvironmentVariable("BIOLAYER_VIP_SECRET", Secret);
    }

    static IHTMLInputElement Input(InternetExplorer ie, string id)
    {
        return (IHTMLInputElement)Agent.Element(ie, id);
    }

    static string Value(IHTMLInputElement input)
    {
        return Agent.UI(() => input.value);
    }

    // The login bar asks for the finger; the user swipes it.
    static void Swipe(InternetExplorer ie)
    {
        Assert.True(Agent.WaitFor(() => Agent.Element(ie, Bar) != null));
        BioLayer.Swipe(FingerType.FINGER_RIGHT_INDEX);
    }

    internal static bool Logged(int mark, string text)
    {
        // Only log text from mark on is searched, so a line logged by an earlier step or test does
        // not count.
        return Agent.Log().IndexOf(text, mark) >= 0;
    }

    [Fact]
    public void OTPLogonPageGetsTheTokensNextCodeByIdAfterTheSwipeAndIsSubmitted()
    {
        InternetExplorer ie = OpenSite("https://www.ebay.com/");
        try
        {
            // The step is fixed before the page loads, and FreshStep keeps the sign-in within it,
            // so step + 1 is the code expected.
            long step = FreshStep();
            Agent.Go(ie, EbayOTP);
            IHTMLInputElement otp = Input(ie, "otp");
            Swipe(ie);
            Assert.True(Agent.WaitFor(() => Agent.Url(ie) == "https://signin.ebay.com/ws/done"));
            // Of the current code and the next one, the next one is used.
            Assert.Equal(Totp(Secret, step + 1), Value(otp));
        }
        finally
        {
            Done(ie);
        }
    }

    [Fact]
    public void ActivationPageGetsTheCredentialIdAndBothCodes()
    {
        const string secret = "GEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQ";
        InternetExplorer ie = OpenSite("https://www.ebay.com/", secret);
        try
        {
            long step = FreshStep();
            Agent.Go(ie, "https://signin.ebay.com/ws/eBayISAPI.dll?ActivateSecurityToken");
            IHTMLInputElement cid = Input(ie, "cid"), otp1 = Input(ie, "otp1"), otp2 = Input(ie, "otp2");
            Swipe(ie);
            Assert.True(Agent.WaitFor(() => Agent.Url(ie) == "https://signin.ebay.com/ws/activated"));
            // The credential id, the current code and the next one, in that order.
            Assert.Equal(new[] { Environment.GetEnvironmentVariable("BIOLAYER_VIP_CID"), Totp(secret, step), Totp(secret, step + 1) },
                new[] { Value(cid), Value(otp1), Value(otp2) });
        }
        finally
        {
            Done(ie);
        }
    }

    [Fact]
    public void OTPInputFoundByNameAndAUsedCodeWaitsForTheNextOne()
    {
        const string secret = "OZJAN0DIRSMY9DGG", page = "https://www.vault-test.com/otp.html";
        List<InternetExplorer> windows = new List<InternetExplorer>();
        // Each sign-in in a window of its own, as a window's ended OTP action is dropped only
        // after its page has moved on.
        InternetExplorer OTPPage()
        {
            InternetExplorer w = OpenSite("https://www.vault-test.com/", secret);
            windows.Add(w);
            Agent.Go(w, page);
            return w;
        }
        try
        {
            long step = FreshStep();
            InternetExplorer ie = OTPPage();
            IHTMLInputElement code = Input(ie, "code");
            Swipe(ie);
            Assert.True(Agent.WaitFor(() => Agent.Url(ie) == "https://www.vault-test.com/done.html"));
            Assert.Equal(Totp(secret, step + 1), Value(code));

            // In the same step the token has no unused code: VipTimer counts down to the next
            // one, and its Cancel ends the sign-in with nothing filled.
            ie = OTPPage();
            Swipe(ie);
            Assert.True(Agent.WaitFor(() => Agent.InFrame(ie, Timer, VipTimer.HTML_ID_BUTTON_CANCEL) != null));
            // The first word of the countdown is the whole seconds left, at most one full 30 s
            // step.
            Assert.InRange(int.Parse(Agent.InFrame(ie, Timer, VipTimer.HTML_ID_SECONDS).innerText.Split(' ')[0]), 1, 30);
            // Marked just before the click, so only this cancel's log line can satisfy the wait.
            int mark = Agent.Log().Length;
            Agent.Click(Agent.InFrame(ie, Timer, VipTimer.HTML_ID_BUTTON_CANCEL));
            Assert.True(Agent.WaitFor(() => Logged(mark, "OTP Login Cancelled or failed.")));
            // Cancel removes the timer and leaves the page where it was, with the field still
            // empty.
            Assert.Null(Agent.Element(ie, Timer));
            Assert.Equal(page, Agent.Url(ie));
            Assert.Equal("", Value(Input(ie, "code")));

            // A sign-in closed at the login bar does not forget the used code.
            ie = OTPPage();
            Assert.True(Agent.WaitFor(() => Agent.InFrame(ie, Bar, LoginHtmlBar.HTML_ID_BUTTON_CLOSE) != null));
            mark = Agent.Log().Length;
            Agent.Click(Agent.InFrame(ie, Bar, LoginHtmlBar.HTML_ID_BUTTON_CLOSE));
            Assert.True(Agent.WaitFor(() => Logged(mark, "OTP Login Cancelled or failed.")));
            ie = OTPPage();
            Swipe(ie);
            Assert.True(Agent.WaitFor(() => Agent.Element(ie, Timer) != null));
            // Still the same step: had it moved on, the token would have a fresh code and the
            // timer would prove nothing about the remembered one.
            Assert.Equal(step, DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30);
        }
        finally
        {
            // Closes every window the test opened, each close also restoring the default secret.
            windows.ForEach(Done);
        }
    }

    [Theory]
    [InlineData("BIOLAYER_SENSOR")]
    [InlineData("BIOLAYER_VIP_CID")]
    public void NoOTPSignInWithoutASensorOrAToken(string setting)
    {
        InternetExplorer ie = OpenSite("https://www.ebay.com/");
        string value = Environment.GetEnvironmentVariable(setting);
        // An empty value takes the sensor or the token away for this case only; the finally puts
        // the old value back.
        Environment.SetEnvironmentVariable(setting, "");
        try
        {
            Agent.Go(ie, EbayOTP);
            // No bar within 1.5 s counts as none; the page must stay as it was and the field
            // empty.
            Assert.False(Agent.WaitFor(() => Agent.Element(ie, Bar) != null, 1500));
            Assert.Equal(EbayOTP, Agent.Url(ie));
            Assert.Equal("", Value(Input(ie, "otp")));
        }
        finally
        {
            Environment.SetEnvironmentVariable(setting, value);
            Done(ie);
        }
    }
}

public class VipDiscoveryTests
{
    const string Dialog = "VipDiscoveryHtmlDialog_Frame";
    const string GeicoSignIn = "https://service.geico.com/insite/", GeicoSignedIn = "https://service.geico.com/insite/login.xhtml";

    // The sign-in page, then the signed-in page, in one step of the user (no scan between).
    static void SignIn(InternetExplorer ie, string signIn, string signedIn)
    {
        Agent.UI(() =>
        {
            Agent.Go(ie, signIn);
            Agent.Go(ie, signedIn);
        });
    }

    static IHTMLElement Button(InternetExplorer ie, string id)
    {
        IHTMLElement button = Agent.InFrame(ie, Dialog, id);
        Assert.NotNull(button);
        return button;
    }

    [Theory]
    [InlineData("https://signin.ebay.com/ws/eBayISAPI.dll?SignIn", "https://my.ebay.com/", "https://signin.ebay.com/ws/eBayISAPI.dll?ActivateSecurityToken")]
    [InlineData("https://www.paypal.com/", "https://www.paypal.com/us/cgi-bin/webscr?cmd=_login-done&login_access=1", "https://www.paypal.com/us/cgi-bin/webscr?cmd=_activate-security-key-any")]
    [InlineData(GeicoSignIn, GeicoSignedIn, "https://service.geico.com/insite/vipActivate.xhtml")]
    public void SignedInPageOffersTheTokenAndGetStartedOpensTheActivationPage(string signIn, string signedIn, string activation)
    {
        InternetExplorer ie = OTPTests.OpenSite(signedIn);
        try
        {
            SignIn(ie, signIn, signedIn);
            Agent.Click(Button(ie, VipDiscoveryHtmlDialog.HTML_ID_BUTTON_GetStarted));
            Assert.Equal(activation, Agent.Url(ie));
        }
        finally
        {
            OTPTests.Done(ie);
        }
    }

    [Fact]
    public void NotNowAndCloseHideTheOfferAndDontShowSuppressesItForTheDomain()
    {
        InternetExplorer ie = OTPTests.OpenSite(GeicoSignedIn);
        string cid = Environment.GetEnvironmentVariable("BIOLAYER_VIP_CID");
        try
        {
            // DontShow comes last because it suppresses the offer for the domain, so after it
            // Button would find no dialog for a later id.
            foreach (string id in new[] { VipDiscoveryHtmlDialog.HTML_ID_BUTTON_NOTNOW, VipDiscoveryHtmlDialog.HTML_ID_BUTTON_CLOSE, VipDiscoveryHtmlDialog.HTML_ID_BUTTON_DONTSHOW })
            {
                SignIn(ie, GeicoSignIn, GeicoSignedIn);
                Agent.Click(Button(ie, id));
                Assert.Null(Agent.Element(ie, Dialog));
                Assert.Equal(GeicoSignedIn, Agent.Url(ie));
            }
            Assert.True(BioAdapter.TLDIsVIPSuppressed(GeicoSignedIn));
            SignIn(ie, GeicoSignIn, GeicoSignedIn);
            Assert.Null(Agent.Element(ie, Dialog));

            // Nor is it offered without a token.
            BioAdapter.TLDSetVIPSuppressed(GeicoSignedIn, false);
            Environment.SetEnvironmentVariable("BIOLAYER_VIP_CID", "");
            SignIn(ie, GeicoSignIn, GeicoSignedIn);
            Assert.Null(Agent.Element(ie, Dialog));
        }
        finally
        {
            // Token and suppression are put back even when an assertion fails, as later tests
            // share them.
            Environment.SetEnvironmentVariable("BIOLAYER_VIP_CID", cid);
            BioAdapter.TLDSetVIPSuppressed(GeicoSignedIn, false);
            OTPTests.Done(ie);
        }
    }

    [Fact]
    public void SavingThePasswordOffersTheTokenThatTheSignedInPageAskedFor()
    {
        const string signIn = "https://www.trusted-bank.com/trustedbank/app";
        bool always = BioAdapter.AlwaysRemberWLOPassword;
        // Off for this test, so the password is offered through the register bar rather than saved
        // at once; the finally puts the old value back.
        BioAdapter.AlwaysRemberWLOPassword = false;
        InternetExplorer ie = Agent.Open("https://www.trusted-bank.com/");
        try
        {
            int mark = Agent.Log().Length;
            Agent.Go(ie, signIn);
            // The form is filled and sent only once the agent has hooked the submit button, so the
            // click reaches the hooked handler.
            Assert.True(Agent.WaitFor(() => OTPTests.Logged(mark, "Submit button event attached.")));
            Agent.TypeInto(ie, "user", "ann");
            Agent.TypeInto(ie, "pass", "pw1");
            Agent.Click(Agent.Element(ie, "go"));
            // No saved password for the domain yet: the signed-in page asks for the offer, which
            // waits.
            Assert.Equal(signIn + "?x=home", Agent.Url(ie));
            Assert.Null(Agent.Element(ie, Dialog));

            Assert.True(Agent.WaitFor(() => Agent.Bar(ie, RegisterHtmlBar.HTML_ID_BUTTON_SAVE) != null));
            // Only saving the password lets the waiting offer show.
            Agent.Click(Agent.Bar(ie, RegisterHtmlBar.HTML_ID_BUTTON_SAVE));
            Assert.NotNull(Agent.Element(ie, Dialog));
        }
        finally
        {
            BioAdapter.AlwaysRemberWLOPassword = always;
            Agent.Close(ie);
        }
    }
}
