/*
 * Runs a browser sign-in that returns an access token to a local HTTP listener. Start opens the
 * listener on the redirect prefix, then opens the authorization URL with the scopes joined by %20
 * and a new GUID as state. Update polls the pending request each frame. A request with query
 * parameters is answered with the local page and ends listening, and its token is kept only when
 * the state matches. A request without parameters is answered the same way and the listener
 * restarts; a failed wait drops the listener.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using UnityEngine;

public class TwitchIntegration : MonoBehaviour
{
    private struct Secrets
    {
        public string accessToken;
        public string state;
    }

    private const string CLIENT_ID = "YOUR_TWITCH_CLIENT_ID";
    private const string REDIRECT_URI = "http://localhost:25374/redirect/";
    private const string RESPONSE_TYPE = "token";
    private const string FORCE_VERIFY = "false";

    private const string AUTH_PATH = "https://id.twitch.tv/oauth2/authorize?client_id={0}&redirect_uri={1}&response_type={2}&scope={3}&state={4}&force_verify={5}";
    private const string LOCAL_PAGE_PATH = "redirect.html";

    private HttpListener httpListener;
    private Task<HttpListenerContext> httpTask;

    public string[] scopes;

    private Secrets secrets;

    private void StartServer()
    {
        httpListener = new HttpListener();
        httpListener.Prefixes.Add(REDIRECT_URI);
        httpListener.Start();
        // Only one request is awaited at a time; Update checks this task each frame and never
        // blocks on it.
        httpTask = httpListener.GetContextAsync();
    }
    private void BeginClientAuth()
    {
        var id = Guid.NewGuid().ToString();
        secrets.state = id;
        Application.OpenURL(string.Format(AUTH_PATH, CLIENT_ID, REDIRECT_URI, RESPONSE_TYPE, string.Join("%20", scopes), id, FORCE_VERIFY));
    }
    private void Start()
    {
        StartServer();
        BeginClientAuth();
    }
    private void OnDestroy()
    {
        if (httpListener != null)
        {
            httpListener.Stop();
        }
    }

    private void Update()
    {
        if (httpListener != null && httpTask != null && httpTask.IsCompleted)
        {
            if (httpTask.IsFaulted)
            {
                httpListener.Stop();
                httpListener = null;
                httpTask = null;
                return;
            }
            if (httpTask.Result.Request.QueryString.Count > 0)
            {
                // A mismatched or missing state leaves accessToken unset, though the page is still
                // served.
                if (secrets.state == httpTask.Result.Request.QueryString.Get("state"))
                {
                    Debug.Log("Twitch Auth OK");
                    secrets.accessToken = httpTask.Result.Request.QueryString.Get("access_token");
                }
                Stream output = httpTask.Result.Response.OutputStream;
                var buffer2 = File.ReadAllBytes(LOCAL_PAGE_PATH);
                output.Write(buffer2, 0, buffer2.Length);
                output.Close();
                httpListener.Stop();
                httpListener = null;
                httpTask = null;
                return;
            }
            Debug.Log(httpTask.Result.Request.Url);
            Stream output2 = httpTask.Result.Response.OutputStream;
            var buffer = File.ReadAllBytes(LOCAL_PAGE_PATH);
            output2.Write(buffer, 0, buffer.Length);
            output2.Close();
            httpListener.Stop();
            httpListener = null;
            httpTask = null;
            // A new listener is started on the same prefix to wait for the next request.
            StartServer();
        }
    }
}
