using System.Collections;

namespace TaldaRio.WebViewSDK
{
	public static class WebViewFactory
	{
		/// A web view over UniWebView (no options are read yet)
		public static IWebView CreateWebView(Hashtable options)
		{
			return new UniWebViewWrapper();
		}
	}
}
