using System;
using System.Collections.Generic;
using System.Reflection;
using BioLayerAdapter;
using IEWebSiteLogon;
using IEWebSiteLogon.UI;
using mshtml;
using SHDocVw;
using Xunit;

public class SignInTests
{
    /// <summary>
    /// Resources is internal to the agent's assembly, so its strings are read by reflection. A name
    /// that does not exist makes GetProperty give null, and GetValue then throws a
    /// NullReferenceException.
    /// </summary>
    static string R(string name)
    {
        return (string)typeof(IEWLOForm).Assembly.GetType("IEWebSiteLogon.Properties.Resources")
            .GetProperty(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
    }

    /// <summary>
    /// Each account's password is the account name plus -pw, so ann gets ann-pw.
    /// </summary>
    static void Save(string url, params string[] accounts)
    {
        List<WEBProfile> list = new List<WEBProfile>();
        foreach (string account in accounts)
            list.Add(new WEBProfile(account, account + "-pw", "", url));
        BioAdapter.SetProfileList(url, list);
    }

    /// <summary>Saves the accounts for the host's domain, opens its sign-in page and waits for the login bar.</summary>
    static InternetExplorer SignInPage(string host, params string[] accounts)
    {
        Save("https://" + host + "/signin.html", accounts);
        InternetExplorer ie = Agent.Open("https://" + host + "/signin.html");
        Assert.True(Agent.WaitFor(() => Agent.Bar(ie, LoginHtmlBar.HTML_ID_DESCRIPTION) != null));
        return ie;
    }

    static string Description(InternetExplorer ie)
    {
        return Agent.UI(() => Agent.Bar(ie, LoginHtmlBar.HTML_ID_DESCRIPTION).innerText);
    }

    static string Value(IHTMLElement input)
    {
        return Agent.UI(() => ((IHTMLInputElement)input).value);
    }

    static void LogIn(InternetExplorer ie, string password)
    {
        IHTMLElement box = Agent.Bar(ie, LoginHtmlBar.HTML_ID_INPUT_PASSWORD);
        Agent.UI(() => { ((IHTMLInputElement)box).value = password; });
        Agent.Click(Agent.Bar(ie, LoginHtmlBar.HTML_ID_BUTTON_LOGIN));
    }

    [Fact]
    public void ASwipeFillsTheSavedAccountIntoThePageAndSubmitsIt()
    {
        InternetExplorer ie = SignInPage("www.swipe-signin.com", "ann");
        try
        {
            IHTMLElement user = Agent.Element(ie, "user"), pass = Agent.Element(ie, "pass");
            // The account name is shown in the element around the description.
            Assert.Contains("ann", Agent.UI(() => ((IHTMLElement)((IHTMLDOMNode)Agent.Bar(ie, LoginHtmlBar.HTML_ID_DESCRIPTION)).parentNode).innerText));
            Assert.Equal(R("IDS_SWIPE_FINGER"), Description(ie));

            BioLayer.Swipe(FingerType.FINGER_RIGHT_INDEX);
            Assert.True(Agent.WaitFor(() => Agent.Url(ie) == "https://www.swipe-signin.com/welcome.html"));
            Assert.Equal("ann", Value(user));
            Assert.Equal("ann-pw", Value(pass));
        }
        finally
        {
            Agent.Close(ie);
        }
    }

    [Fact]
    public void ThePasswordInTheBarSignsInWithTheChosenAccountAndAWrongOneIsRefused()
    {
        InternetExplorer ie = SignInPage("www.password-signin.com", "ann", "bob");
        try
        {
            IHTMLElement user = Agent.Element(ie, "user"), pass = Agent.Element(ie, "pass");
            IHTMLElement select = Agent.Bar(ie, LoginHtmlBar.HTML_ID_SELECT_ACCOUNT);
            // innerText joins the options' texts with nothing between, so ann and bob read annbob.
            Assert.Equal("annbob", Agent.UI(() => select.innerText));
            // Index 1 chooses bob, the second account.
            Agent.UI(() => { ((IHTMLSelectElement)select).selectedIndex = 1; });

            LogIn(ie, "wrong");
            // A wrong password fills nothing and leaves the page unsubmitted.
            Assert.Equal(R("IDS_INCORRECT_PASSWORD"), Description(ie));
            Assert.Equal("", Value(user));
            Assert.Equal("https://www.password-signin.com/signin.html", Agent.Url(ie));

            // With the right password the chosen account, bob, is filled, not the first one.
            LogIn(ie, "Secret1");
            Assert.True(Agent.WaitFor(() => Agent.Url(ie) == "https://www.password-signin.com/welcome.html"));
            Assert.Equal("bob", Value(user));
            Assert.Equal("bob-pw", Value(pass));
        }
        finally
        {
            Agent.Close(ie);
        }
    }

    [Theory]
    [InlineData("www.close-signin.com", LoginHtmlBar.HTML_ID_BUTTON_CLOSE)]
    [InlineData("www.cancel-signin.com", LoginHtmlBar.HTML_ID_BUTTON_CANCEL)]
    public void CloseOrCancelEndsTheSignInWithoutFilling(string host, string button)
    {
        InternetExplorer ie = SignInPage(host, "ann");
        try
        {
            IHTMLElement user = Agent.Element(ie, "user");
            Agent.Click(Agent.Bar(ie, button));
            Assert.True(Agent.WaitFor(() => Agent.Element(ie, HtmlBarBase.HTML_ID_FRAME) == null));
            // The field must stay empty for a whole second; WaitFor returning false means it did.
            Assert.False(Agent.WaitFor(() => Value(user) != "", 1000));
            Assert.Equal("https://" + host + "/signin.html", Agent.Url(ie));
        }
        finally
        {
            Agent.Close(ie);
        }
    }

    // The tests' config.json gives its own domain signin-live.com the sample's login.live.com
    // rules: the user name on /login..., the password on /password...
    [Fact]
    public void ASiteThatAsksForThePasswordOnTheNextPageGetsItThere()
    {
        Save("https://www.signin-live.com/login.live.com/login.html", "pat@live.com");
        InternetExplorer ie = Agent.Open("https://www.signin-live.com/login.live.com/login.html");
        try
        {
            // passwd is set inside the wait below, once the second page has the field.
            IHTMLElement login = Agent.Element(ie, "login"), passwd = null;
            Assert.True(Agent.WaitFor(() => Agent.Bar(ie, LoginHtmlBar.HTML_ID_DESCRIPTION) != null));
            BioLayer.Swipe(FingerType.FINGER_RIGHT_INDEX);

            Assert.True(Agent.WaitFor(() => (passwd = Agent.Element(ie, "passwd")) != null));
            // The user name was filled on the first page and the password on the next.
            Assert.Equal("pat@live.com", Value(login));
            Assert.True(Agent.WaitFor(() => Agent.Url(ie) == "https://www.signin-live.com/login.live.com/done.html"));
            Assert.Equal("pat@live.com-pw", Value(passwd));
        }
        finally
        {
            Agent.Close(ie);
        }
    }

    [Fact]
    public void ASiteSetToNeverForThisSiteGetsNoBarUntilEnabledAgain()
    {
        string url = "https://www.never-signin.com/signin.html";
        Save(url, "ann");
        // Suppressed before the window opens, so even the first scan finds the site set to never.
        BioAdapter.SetAuthenticationSuppressed(url);
        InternetExplorer ie = Agent.Open(url);
        try
        {
            Assert.False(Agent.WaitFor(() => Agent.Bar(ie, LoginHtmlBar.HTML_ID_DESCRIPTION) != null, 1500));
            BioAdapter.SetAuthenticationEnabled(url);
            Agent.Go(ie, url);
            Assert.True(Agent.WaitFor(() => Agent.Bar(ie, LoginHtmlBar.HTML_ID_DESCRIPTION) != null));
        }
        finally
        {
            Agent.Close(ie);
        }
    }

    [Fact]
    public void TheSensorFocusFollowsTheWindow()
    {
        InternetExplorer ie = SignInPage("www.focus-signin.com", "ann"), other = null;
        try
        {
            IHTMLElement user = Agent.Element(ie, "user");
            IHTMLElement logo = Agent.Bar(ie, LoginHtmlBar.HTML_ID_LOGO);
            UIResource images = new UIResource();
            // The placeholder logo and pause images are alike, so the logo is blanked to see it set.
            Agent.UI(() => logo.setAttribute("src", "", 1));

            // A new window comes to the front and takes the sensor focus from ie.
            other = Agent.UI(() => new InternetExplorer());
            Assert.True(Agent.WaitFor(() => Description(ie) == R("IDS_NO_FP_FOCUS")));
            Assert.Equal(UIResource.FromDataToSrc(images.Pause), Agent.UI(() => logo.getAttribute("src")));
            // Blanked again so the next src check shows the logo set anew.
            Agent.UI(() => logo.setAttribute("src", "", 1));
            BioLayer.Swipe(FingerType.FINGER_RIGHT_INDEX);
            // A swipe while the window is not in front fills nothing.
            Assert.False(Agent.WaitFor(() => Value(user) != "", 1000));

            Agent.UI(() => ie.BringToFront());
            Assert.True(Agent.WaitFor(() => Description(ie) == R("IDS_SWIPE_FINGER")));
            Assert.Equal(UIResource.FromDataToSrc(images.Logo), Agent.UI(() => logo.getAttribute("src")));
            BioLayer.Swipe(FingerType.FINGER_RIGHT_INDEX);
            Assert.True(Agent.WaitFor(() => Value(user) == "ann"));
        }
        finally
        {
            Agent.Close(ie);
            if (other != null)
                Agent.Close(other);
        }
    }

    // Without a sensor the identity's password is the way in (IsBiometric is false): the bar
    // opens with the password notice and shows it whether its window is in front or not.
    [Fact]
    public void WithoutASensorTheBarAsksForThePasswordInFrontOrNot()
    {
        Environment.SetEnvironmentVariable("BIOLAYER_SENSOR", "0");
        // Declared outside the try so the finally resets the sensor even when opening the page
        // fails.
        InternetExplorer ie = null, other = null;
        try
        {
            ie = SignInPage("www.nobio-signin.com", "ann");
            // No logo is shown without a sensor.
            Assert.Null(Agent.Bar(ie, LoginHtmlBar.HTML_ID_LOGO));
            Assert.Equal(R("IDS_ENTER_PASSWORD_NOTICE"), Description(ie));

            other = Agent.UI(() => new InternetExplorer());
            Assert.True(Agent.WaitFor(() => Description(ie) == R("IDS_ENTER_PASSWORD_NOTICE")));
            Agent.UI(() => ie.BringToFront());
            // The notice must hold for 1.5 s after the window comes to the front.
            Assert.False(Agent.WaitFor(() => Description(ie) != R("IDS_ENTER_PASSWORD_NOTICE"), 1500));
        }
        finally
        {
            Environment.SetEnvironmentVariable("BIOLAYER_SENSOR", "1");
            if (ie != null)
                Agent.Close(ie);
            if (other != null)
                Agent.Close(other);
        }
    }
}
