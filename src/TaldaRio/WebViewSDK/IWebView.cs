/*
 * Delegate types and an interface describe a native web view: callers set its flags, call Init
 * with the owning component, load or post a URL, and register delegates to hear of load
 * completion, close requests, script results, page messages and key codes.
 */
using UnityEngine;

namespace TaldaRio.WebViewSDK
{
	public delegate void LoadCompleteDelegate(IWebView webView, bool success, string errorMessage);

	public delegate bool ShouldCloseDelegate(IWebView webView);

	public delegate void OnEvalJavaScriptCompleteDelegate(IWebView webView, string result);

	public delegate void ReceivedMessageDelegate(IWebView webView, IWebViewMessage message);

	public delegate void KeyReceivedDelegate(IWebView webView, int keyCode);

	/// A native web view shown over the game
	public interface IWebView
	{
		bool AutoShowWhenLoadComplete { get; set; }
		bool BackButtonEnable { get; set; }
		bool BouncesEnable { get; set; }
		bool ImmersiveMode { get; set; }
		bool OpenLinksInExternalBrowser { get; set; }

		/// Attaches the view to the object that owns it
		IWebView Init(Component owner);
		void Show();
		void Hide();
		void Load(string url);
		void Post(string url, string postData);
		void Stop();
		void EvaluatingJavascript(string javascript);
		void CleanCookie(string key);
		void SetMargins(int left, int top, int right, int bottom);
		void SetBackgroundColor(Color color);
		void SetShowSpinnerWhenLoading(bool show);
		void SetUseWideViewPort(bool use);
		void RegisterLoadCompleteDelegate(LoadCompleteDelegate handler);
		void RegisterShouldCloseDelegate(ShouldCloseDelegate handler);
		void RegisterOnEvalJavaScriptCompleteDelegate(OnEvalJavaScriptCompleteDelegate handler);
		void RegisterReceivedMessageDelegate(ReceivedMessageDelegate handler);
		void RegisterKeyReceivedDelegate(KeyReceivedDelegate handler);
	}
}
