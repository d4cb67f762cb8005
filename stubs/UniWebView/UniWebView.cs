// Stand-in for UniWebView 2 (onevcat), a Unity webview plugin: a plain webview that keeps its URL, insets (margins),
// flags and visibility and loads nothing visible; a load completes, as a blank page, on the next frame.
// Scripts the game evaluates answer empty; no page runs, so it raises no keys or close requests, and a page message only
// when the user follows one of the page's uniwebview:// links (FollowLink).
using System.Collections.Generic;
using System.Linq;
using System.Web;
using UnityEngine;

public class UniWebViewEdgeInsets
{
    public int top;
    public int left;
    public int bottom;
    public int right;

    public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight)
    {
        top = aTop;
        left = aLeft;
        bottom = aBottom;
        right = aRight;
    }
}

public struct UniWebViewMessage
{
    public string rawMessage;
    public string path;
    public Dictionary<string, string> args;
}

public static class UniWebViewHelper
{
    public static int screenWidth => Screen.width;
    public static int screenHeight => Screen.height;
}

public class UniWebView : MonoBehaviour
{
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
    public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);
    public delegate void EvalJavaScriptFinishedDelegate(UniWebView webView, string result);
    public delegate bool WebViewShouldCloseDelegate(UniWebView webView);
    public delegate void ReceivedKeyCodeDelegate(UniWebView webView, int keyCode);

    public event LoadCompleteDelegate OnLoadComplete;
    public event ReceivedMessageDelegate OnReceivedMessage;
    public event EvalJavaScriptFinishedDelegate OnEvalJavaScriptFinished;
    public event WebViewShouldCloseDelegate OnWebViewShouldClose;
    public event ReceivedKeyCodeDelegate OnReceivedKeyCode;

    public string url;
    public UniWebViewEdgeInsets insets = new UniWebViewEdgeInsets(0, 0, 0, 0);
    public bool autoShowWhenLoadComplete;
    public bool backButtonEnable = true;
    public bool bouncesEnable;
    public bool immersiveMode = true;
    public bool openLinksInExternalBrowser;

    public bool IsShowing { get; private set; }

    private bool loading;

    public void Load(string aUrl)
    {
        url = aUrl;
        loading = true;
    }

    public void LoadHTMLString(string htmlString, string baseUrl)
    {
        Load(baseUrl);
    }

    public void Stop()
    {
        loading = false;
    }

    public void Show()
    {
        IsShowing = true;
    }

    public void Hide()
    {
        IsShowing = false;
    }

    // No page runs: scripts give an empty result.
    public void EvaluatingJavaScript(string javaScript)
    {
        OnEvalJavaScriptFinished?.Invoke(this, string.Empty);
    }

    // The message of a uniwebview://PATH?KEY=VALUE&... link: its path and its query's arguments.
    public void FollowLink(string link)
    {
        int start = link.IndexOf("://") + 3, query = link.IndexOf('?');
        var args = HttpUtility.ParseQueryString(query < 0 ? string.Empty : link.Substring(query));
        OnReceivedMessage?.Invoke(this, new UniWebViewMessage
        {
            rawMessage = link,
            path = query < 0 ? link.Substring(start) : link.Substring(start, query - start),
            args = args.AllKeys.ToDictionary(key => key, key => args[key])
        });
    }

    // Nothing is drawn or stored: no cookies, background, spinner or viewport to keep.
    public void CleanCookie(string key = null)
    {
    }

    public void SetBackgroundColor(Color color)
    {
    }

    public void SetShowSpinnerWhenLoading(bool show)
    {
    }

    public void SetUseWideViewPort(bool use)
    {
    }

    private void Update()
    {
        if (!loading)
        {
            return;
        }
        loading = false;
        if (autoShowWhenLoadComplete)
        {
            Show();
        }
        OnLoadComplete?.Invoke(this, true, null);
    }
}
