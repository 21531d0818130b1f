/*
 * Drives the Twitch OAuth implicit-flow redirect through a real HTTP client against the scene's
 * local listener on port 25374. The authorize URL is read back from the log. Tokens are read from
 * a private field by reflection.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

public class TwitchTests : SceneTest
{
    readonly HttpClient browser = new HttpClient();

    /// <summary>Runs frames until the request is answered, as the listener is served from Update.</summary>
    T Answer<T>(Task<T> request)
    {
        // Each try runs at least one frame plus a 5 ms sleep, for up to 500 tries. If the request
        // failed, `Result` rethrows the failure, and `ThrowsAny` relies on that.
        for (int i = 0; i < 500 && !request.IsCompleted; i++)
        {
            Frames(1);
            Thread.Sleep(5);
        }
        return request.Result;
    }

    string Token()
    {
        // `secrets` is a private instance field, so reflection is used to reach its `accessToken`.
        var secrets = typeof(TwitchIntegration).GetField("secrets", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Get<TwitchIntegration>("Twitch"));
        return (string)secrets.GetType().GetField("accessToken").GetValue(secrets);
    }

    [Fact]
    public void RedirectServesThePageAndKeepsTheTokenOfItsOwnState()
    {
        // The test's copy of `redirect.html` is the expected body for every answered request.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "redirect.html"), "redirect.html");
        string page = File.ReadAllText("redirect.html");
        Build("Twitch");
        Get<TwitchIntegration>("Twitch").scopes = new[] { "chat:read", "chat:edit" };
        Frames(1);
        var url = Regex.Match(log.ToString(), "OpenURL: (.*)").Groups[1].Value;
        Assert.StartsWith("https://id.twitch.tv/oauth2/authorize?client_id=YOUR_TWITCH_CLIENT_ID&redirect_uri=http://localhost:25374/redirect/&response_type=token&scope=chat:read%20chat:edit&state=", url);
        // The state parameter must be a GUID. Only a redirect carrying this same state is
        // accepted.
        string state = Regex.Match(url, "state=([^&]+)").Groups[1].Value;
        Assert.True(Guid.TryParse(state, out _));

        // A request without a token still gets the page.
        Assert.Equal(page, Answer(browser.GetStringAsync("http://localhost:25374/redirect/")));
        Assert.Equal(page, Answer(browser.GetStringAsync($"http://localhost:25374/redirect/?access_token=T&state={state}")));
        Assert.Contains("Twitch Auth OK", log.ToString());
        Assert.Equal("T", Token());
        // Once a token is accepted, further requests fail.
        Assert.ThrowsAny<Exception>(() => Answer(browser.GetStringAsync("http://localhost:25374/redirect/")));

        scene.Quit();
        Start("Twitch");
        // With a state from a different start, the page is still served but no token is stored.
        // The listener stops afterward in this case too.
        Assert.Equal(page, Answer(browser.GetStringAsync("http://localhost:25374/redirect/?access_token=X&state=other")));
        Assert.Null(Token());
        Assert.ThrowsAny<Exception>(() => Answer(browser.GetStringAsync("http://localhost:25374/redirect/")));
    }
}
