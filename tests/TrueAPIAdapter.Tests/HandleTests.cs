using System;
using TrueAPIAdapter;
using Xunit;

public class HandleTests
{
    static IDisposable Wrap(string kind, uint h)
    {
        switch (kind)
        {
            case "Card": return new TA_Card(ref h);
            case "App": return new TA_App(ref h);
            case "Context": return new TA_Context(ref h);
            case "Identity": return new TA_Identity(ref h);
            case "Macro": return new TA_Macro(ref h);
            default: return new TA_Shortcut(ref h);
        }
    }

    [Fact]
    public void DisposeReleasesAndSecondWrapperIsRefused()
    {
        uint h = 101;
        TA_Context first = new TA_Context(ref h);
        TA_Context second = new TA_Context(first);
        first.Dispose();
        Assert.Equal("TA_Err_HandleReleased", Assert.Throws<TA_Exception>(() => second.Dispose()).Message);
    }

    /// <summary>
    /// Each row uses its own handle so that one row's release cannot make another row's Dispose
    /// throw.
    /// </summary>
    [Theory]
    [InlineData("Card", 201u)]
    [InlineData("App", 202u)]
    [InlineData("Context", 203u)]
    [InlineData("Identity", 204u)]
    [InlineData("Macro", 205u)]
    [InlineData("Shortcut", 206u)]
    public void EachWrapperReleasesItsHandleOnceAndRefusesZero(string kind, uint h)
    {
        // The first Dispose releases the handle without error.
        Wrap(kind, h).Dispose();
        // A fresh wrapper around an already released value is refused too, so the release is
        // remembered per handle value rather than per wrapper.
        Assert.Equal("TA_Err_HandleReleased", Assert.Throws<TA_Exception>(() => Wrap(kind, h).Dispose()).Message);
        // Handle 0 is always rejected as invalid.
        Assert.Equal("TA_Err_InvalidHandle", Assert.Throws<TA_Exception>(() => Wrap(kind, 0).Dispose()).Message);
    }
}
