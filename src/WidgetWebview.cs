/*
 * Wraps a platform web view in a widget: it creates the native view, positions it with screen
 * margins, forwards settings, and relays the view's messages and key presses as events. Init must
 * run first, because every property setter and method goes straight to the webview field it
 * creates. Messages and keys that come from another web view are dropped before they reach
 * OnMessageReceived or OnKeyReceived. Margins come from a full-screen request, from a scene
 * transform mapped to screen space, or from a default of one eighth of the screen on each side.
 */
using System.Collections.Generic;
using System.Collections;
using TaldaRio;
using TaldaRio.WebViewSDK;

public class WidgetWebview : Widget
{
	/// <summary>
	/// Raised with the message path and its key-value data.
	/// </summary>
	public delegate void MessageHandler(string message, Dictionary<string, string> parameters);
	public delegate void KeyReceivedHandler(int keyCode);
    
    private const CommonLogCategories LOG_CATEGORY = CommonLogCategories.UI;
    private const CommonLogCategories LOG_CATEGORY_VERBOSE = CommonLogCategories.WebViewVerbose;

	public event MessageHandler OnMessageReceived;
	public event KeyReceivedHandler OnKeyReceived;

	public string CurrentUrl { get; protected set; }
	public bool IsFullscreen { get; private set; }

	protected bool visible;
	public bool Visible
	{
		get
		{
			return this.visible;
		}
		set
		{
			// The stored value and the native visibility change together; reading Visible does not
			// query the view.
			this.visible = value;
			if (this.visible) {
				this.webview.Show();
			} else {
				this.webview.Hide();
			}
		}
	}

	public bool BouncesEnable
	{
		get
		{
			return this.webview.BouncesEnable;
		}
		set
		{
			this.webview.BouncesEnable = value;
		}
	}

	public bool ImmersiveMode
	{
		get
		{
			return this.webview.ImmersiveMode;
		}
		set
		{
			this.webview.ImmersiveMode = value;
		}
	}

	public bool BackButtonEnable
	{
		get
		{
			return this.webview.BackButtonEnable;		
		}
		set
		{
			this.webview.BackButtonEnable = value;
		}
	}

	private ShouldCloseDelegate onWebViewShouldClose;
	public ShouldCloseDelegate OnWebViewShouldClose
	{
		get
		{
			return this.onWebViewShouldClose;
		}
		set
		{
			// Assigning adds to the stored delegate instead of replacing it, then registers the
			// combined delegate, so setting the property twice keeps both handlers.
			this.onWebViewShouldClose += value;
			this.webview.RegisterShouldCloseDelegate(this.onWebViewShouldClose);
		}
	}

	private LoadCompleteDelegate onWebViewLoadComplete;
	public LoadCompleteDelegate OnWebViewLoadComplete
	{
		get
		{
			return this.onWebViewLoadComplete;
		}
		set
		{
			// Additive in the same way as OnWebViewShouldClose.
			this.onWebViewLoadComplete += value;
			this.webview.RegisterLoadCompleteDelegate(this.onWebViewLoadComplete);
		}
	}

	private OnEvalJavaScriptCompleteDelegate onEvalJavaScriptComplete;
	public OnEvalJavaScriptCompleteDelegate OnEvalJavaScriptComplete
	{
		get
		{
			return this.onEvalJavaScriptComplete;
		}
		set
		{
			this.onEvalJavaScriptComplete += value;
			this.webview.RegisterOnEvalJavaScriptCompleteDelegate(this.onEvalJavaScriptComplete);
		}
	}

	public bool OpenLinksInExternalBrowser { get;  protected set; }

	protected bool transparent;
	public bool Transparent
	{
		get
		{
			return this.transparent;
		}
		set
		{
			this.transparent = value;
			// Transparent maps only to clear or white, so turning it off resets any custom color
			// to white.
			this.bgColor = this.transparent ? UnityEngine.Color.clear : UnityEngine.Color.white;
			this.webview.SetBackgroundColor(this.bgColor);		
		}
	}

	protected UnityEngine.Color bgColor = UnityEngine.Color.white;
	public UnityEngine.Color BgColor
	{
		get
		{
			return this.bgColor;
		}
		set
		{
			// Clear is routed through Transparent so both fields agree; any other color clears the
			// transparent flag.
			if (value == UnityEngine.Color.clear) {
				this.Transparent = true;
			} else {
				this.transparent = false;
				this.bgColor = value;
				this.webview.SetBackgroundColor(this.bgColor);		
			}
		}
	}

	protected bool showSpinnerWhenLoading = true;
	public bool ShowSpinnerWhenLoading
	{
		get
		{
			return this.showSpinnerWhenLoading;
		}
		set
		{
			this.showSpinnerWhenLoading = value;
			this.webview.SetShowSpinnerWhenLoading(value);
		}
	}

	protected bool useWideViewport;
	public bool UseWideViewport
	{
		get
		{
			return this.useWideViewport;
		}
		set
		{
			this.useWideViewport = value;
			this.webview.SetUseWideViewPort(value);
		}
	}

	public bool AutoShowWhenLoadComplete
	{
		get
		{
			return this.webview.AutoShowWhenLoadComplete;
		}
		set
		{
			this.webview.AutoShowWhenLoadComplete = value;
		}
	}

	protected IWebView webview;

	/// <summary>
	/// Must be called before any other member, because it creates the view that the others use.
	/// </summary>
	public void Init(bool openLinksInExternalBrowser, UnityEngine.Transform box = null, bool forceFullScreen = false)
	{
		this.OpenLinksInExternalBrowser = openLinksInExternalBrowser;
		this.CreateWebView();
		// forceFullScreen wins over box; with neither, the default margins apply.
		if (forceFullScreen) {
			this.SetFullScreenMargins();	
		} else if (box != null) {
			this.SetMargins(box);
		} else {
			this.SetDefaultMargins();
		}
	}

	private void CreateWebView()
	{
		// The game object is inactive while the view is created and bound to this widget, and
		// active again before the defaults are applied.
		this.gameObject.SetActive(false);
		this.webview = WebViewFactory.CreateWebView(new Hashtable()).Init(this);
		this.webview.OpenLinksInExternalBrowser = this.OpenLinksInExternalBrowser;
		this.gameObject.SetActive(true);
		// The defaults go through the property setters so the backing fields and the native view
		// agree; CleanCookie is then called with no key.
		this.SetDefaultProperties();
		this.CleanCookie();

		// The handlers are registered last, after the view is configured.
		this.webview.RegisterReceivedMessageDelegate(this.HandleMessageReceived);
		this.webview.RegisterKeyReceivedDelegate(this.HandleKeyReceived);
	}

	/// <summary>
	/// By overriding this function you can configure the web view creation. 
	/// Add custom delegates etc.
	/// </summary>
	protected virtual void SetDefaultProperties()
	{
		this.BouncesEnable = true;
		this.ImmersiveMode = false;
		this.BackButtonEnable = true;
		this.ShowSpinnerWhenLoading = true;
		this.UseWideViewport = false;
	}

	protected virtual void HandleMessageReceived(IWebView webview, IWebViewMessage message)
	{
		// Ignores events from any other web view that shares these handlers.
		if (webview != this.webview) {
			return;
		}
		this.HandleOwnMessage(message);
	}

	protected virtual void HandleOwnMessage(IWebViewMessage message)
	{
		PSLog.L(LOG_CATEGORY).Invoke(PSLog.Format("Message received: {0}", message.GetRawMessage()));
		if (this.OnMessageReceived != null) {
			this.OnMessageReceived(message.GetPath(), message.GetData());
		}
	}

	protected virtual void HandleKeyReceived(IWebView webview, int keyCode)
	{
		if (webview != this.webview) {
			return;
		}
		this.HandleOwnKeyReceived(keyCode);
	}

	protected virtual void HandleOwnKeyReceived(int keyCode)
	{
		PSLog.L(LOG_CATEGORY).Invoke(PSLog.Format("Key received: {0}", keyCode.ToString()));
		if (this.OnKeyReceived != null) {
			this.OnKeyReceived(keyCode);
		}
	}

	public void UpdateMargins(bool fullScreen, UnityEngine.Transform box = null)
	{
		// Unlike Init, passing false with no box leaves the current margins and IsFullscreen
		// unchanged.
		if (fullScreen) {
			this.SetFullScreenMargins();		
		} else if (box != null) {
			this.SetMargins(box);
		}
	}

	protected virtual void SetDefaultMargins()
	{
		int screenWidth = UniWebViewHelper.screenWidth;
		int screenHeight = UniWebViewHelper.screenHeight;
		// Example: an 800 by 600 screen gives margins of 100, 75, 100 and 75, which leaves a
		// centered 600 by 450 view.
		SetMargins(screenWidth / 8, screenHeight / 8, screenWidth / 8, screenHeight / 8);
	}

	protected void SetMargins(UnityEngine.Transform box)
	{
		// Projects the box into screen space through the camera on the object named GameCamera,
		// then rounds each margin up to whole pixels.
		UnityEngine.Vector4 screenMargins = TaldaRio.ScreenUtils.GetScreenMarginsFromBox(box, UnityEngine.GameObject.Find("GameCamera").GetComponent<tk2dCamera>().ScreenCamera);
		TaldaRio.IVector.IVector4 iScreenMargins = TaldaRio.IVector.CeilToInt(screenMargins);
		this.SetMargins(iScreenMargins.x, iScreenMargins.y, iScreenMargins.z, iScreenMargins.w);
	}

	protected void SetMargins(int left, int top, int right, int bottom)
	{
		this.webview.SetMargins(left, top, right, bottom);
		// Any explicit margins, even all zero, count as not full screen.
		this.IsFullscreen = false;
	}
	private void SetFullScreenMargins()
	{
		this.webview.SetMargins(0, 0, 0, 0);
		this.IsFullscreen = true;
	}

	public void LoadUrl(string url)
	{
		// The URL is logged twice, under the verbose category and the UI category.
		PSLog.L(LOG_CATEGORY_VERBOSE).Invoke(PSLog.Format(LOG_CATEGORY_VERBOSE, "WidgetWebview LoadURL: {0}", url));
		this.CurrentUrl = url;
		PSLog.L(LOG_CATEGORY).Invoke(PSLog.Format("Loading url: {0}", url));
		this.webview.Load(url);
	}

	public void EvaluatingJavascript(string javascript)
	{
		this.webview.EvaluatingJavascript(javascript);
	}

	public void CleanCookie(string key = null)
	{
		this.webview.CleanCookie(key);
	}

	public void PostUrl(string url, string postData)
	{
		// CurrentUrl records the URL requested here for posting as well as for loading.
		this.CurrentUrl = url;
		PSLog.L(LOG_CATEGORY).Invoke(PSLog.Format("Posting to url: {0}", url));
		this.webview.Post(url, postData);
	}

	public void Destroy()
	{
		// Loading is stopped before the widget's game object is destroyed.
		this.webview.Stop();
		TaldaRio.Utils.Destroy(this.gameObject);
	}
}
