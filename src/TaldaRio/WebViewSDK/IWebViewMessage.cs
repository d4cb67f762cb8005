using System.Collections.Generic;

namespace TaldaRio.WebViewSDK
{
	/// A message the page sends to the game (a URL of the game's scheme): its path and arguments
	public interface IWebViewMessage
	{
		string GetRawMessage();
		string GetPath();
		Dictionary<string, string> GetData();
	}
}
