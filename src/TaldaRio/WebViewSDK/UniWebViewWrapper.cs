/*
 * Implements IWebView over a UniWebView component got from or added to the owner given to Init,
 * which must run before any other member. Properties and most methods pass straight through to the
 * view. Init hooks the view's events once, and each forwards to the handler the matching Register*
 * method last stored, with this wrapper as sender and messages wrapped as IWebViewMessage. Post
 * builds a self-submitting HTML form that the view loads.
 */
using System.Collections.Generic;
using System.Linq;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.WebViewSDK
{
	/// IWebView on a UniWebView component of the owner's object
	public class UniWebViewWrapper : IWebView
	{
		/// <summary>
		/// Hands the UniWebView message's raw text, path and arguments on as they are.
		/// </summary>
		private class Message : IWebViewMessage
		{
			private readonly UniWebViewMessage message;

			public Message(UniWebViewMessage message)
			{
				this.message = message;
			}

			public string GetRawMessage()
			{
				return message.rawMessage;
			}

			public string GetPath()
			{
				return message.path;
			}

			public Dictionary<string, string> GetData()
			{
				return message.args;
			}
		}

		private UniWebView view;
		/// <summary>
		/// Read when each event fires, not when Init runs, so a handler registered after Init still
		/// receives events.
		/// </summary>
		private LoadCompleteDelegate loadComplete;
		private ShouldCloseDelegate shouldClose;
		private OnEvalJavaScriptCompleteDelegate evalJavaScriptComplete;
		private ReceivedMessageDelegate receivedMessage;
		private KeyReceivedDelegate keyReceived;

		public bool AutoShowWhenLoadComplete
		{
			get { return view.autoShowWhenLoadComplete; }
			set { view.autoShowWhenLoadComplete = value; }
		}

		public bool BackButtonEnable
		{
			get { return view.backButtonEnable; }
			set { view.backButtonEnable = value; }
		}

		public bool BouncesEnable
		{
			get { return view.bouncesEnable; }
			set { view.bouncesEnable = value; }
		}

		public bool ImmersiveMode
		{
			get { return view.immersiveMode; }
			set { view.immersiveMode = value; }
		}

		public bool OpenLinksInExternalBrowser
		{
			get { return view.openLinksInExternalBrowser; }
			set { view.openLinksInExternalBrowser = value; }
		}

		public IWebView Init(Component owner)
		{
			view = owner.GetOrAddComponent<UniWebView>();
			// Every forwarded event names this wrapper as the sender in place of the UniWebView.
			view.OnLoadComplete += (webView, success, error) => loadComplete.Map(handler => handler(this, success, error));
			// With no handler registered the view is allowed to close; otherwise the handler's
			// answer decides.
			view.OnWebViewShouldClose += webView => shouldClose == null || shouldClose(this);
			view.OnEvalJavaScriptFinished += (webView, result) => evalJavaScriptComplete.Map(handler => handler(this, result));
			view.OnReceivedMessage += (webView, message) => receivedMessage.Map(handler => handler(this, new Message(message)));
			view.OnReceivedKeyCode += (webView, keyCode) => keyReceived.Map(handler => handler(this, keyCode));
			return this;
		}

		public void Show()
		{
			view.Show();
		}

		public void Hide()
		{
			view.Hide();
		}

		public void Load(string url)
		{
			view.Load(url);
		}

		/// UniWebView only loads pages: a form of the post data submits itself to the url
		public void Post(string url, string postData)
		{
			// Each key=value pair is unescaped and then HTML-encoded into a hidden input; empty
			// pairs are dropped and a key with no '=' gets an empty value, so "a=1&&b" gives a="1"
			// and b="".
			var fields = (postData ?? string.Empty).Split('&').Where(pair => pair.Length > 0).Select(pair =>
			{
				var parts = pair.Split(new[] { '=' }, 2);
				return string.Format("<input type=\"hidden\" name=\"{0}\" value=\"{1}\"/>",
					System.Net.WebUtility.HtmlEncode(System.Uri.UnescapeDataString(parts[0])), parts.Length > 1 ? System.Net.WebUtility.HtmlEncode(System.Uri.UnescapeDataString(parts[1])) : string.Empty);
			});
			// The url is HTML-encoded into the form action and also given as the base URL; the
			// body's onload submits the first form.
			var html = string.Format("<html><body onload=\"document.forms[0].submit()\"><form method=\"post\" action=\"{0}\">{1}</form></body></html>",
				System.Net.WebUtility.HtmlEncode(url), string.Concat(fields.ToArray()));
			view.LoadHTMLString(html, url);
		}

		public void Stop()
		{
			view.Stop();
		}

		public void EvaluatingJavascript(string javascript)
		{
			view.EvaluatingJavaScript(javascript);
		}

		public void CleanCookie(string key)
		{
			view.CleanCookie(key);
		}

		public void SetMargins(int left, int top, int right, int bottom)
		{
			// UniWebViewEdgeInsets takes top, left, bottom, right, so the arguments are reordered
			// from this method's left, top, right, bottom.
			view.insets = new UniWebViewEdgeInsets(top, left, bottom, right);
		}

		public void SetBackgroundColor(Color color)
		{
			view.SetBackgroundColor(color);
		}

		public void SetShowSpinnerWhenLoading(bool show)
		{
			view.SetShowSpinnerWhenLoading(show);
		}

		public void SetUseWideViewPort(bool use)
		{
			view.SetUseWideViewPort(use);
		}

		/// Each Register* sets the one handler of its event
		public void RegisterLoadCompleteDelegate(LoadCompleteDelegate handler)
		{
			// Replaces any earlier handler rather than adding to it.
			loadComplete = handler;
		}

		public void RegisterShouldCloseDelegate(ShouldCloseDelegate handler)
		{
			shouldClose = handler;
		}

		public void RegisterOnEvalJavaScriptCompleteDelegate(OnEvalJavaScriptCompleteDelegate handler)
		{
			evalJavaScriptComplete = handler;
		}

		public void RegisterReceivedMessageDelegate(ReceivedMessageDelegate handler)
		{
			receivedMessage = handler;
		}

		public void RegisterKeyReceivedDelegate(KeyReceivedDelegate handler)
		{
			keyReceived = handler;
		}
	}
}
