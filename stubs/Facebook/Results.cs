// Stand-in for the Facebook SDK for Unity 7.x (Facebook.Unity): result interfaces and delegates.
using System.Collections.Generic;
using System.Text.Json;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IAccessTokenRefreshResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
    }

    public interface IShareResult : IResult
    {
    }

    public interface IAppRequestResult : IResult
    {
    }

    public interface IAppLinkResult : IResult
    {
        string Url { get; }
    }

    /// <summary>
    /// This stub builds each result from a dictionary and serializes it into RawResult. The SDK
    /// instead parses the dictionary from the raw response text.
    /// </summary>
    internal class Result : ILoginResult, IAccessTokenRefreshResult, IGraphResult, IShareResult, IAppRequestResult, IAppLinkResult
    {
        public Result(Dictionary<string, object> answer)
        {
            ResultDictionary = answer;
            RawResult = JsonSerializer.Serialize(answer);
            Cancelled = answer.ContainsKey("cancelled");
            if (answer.TryGetValue("error", out object error))
            {
                Error = ((Dictionary<string, object>)error)["message"] as string;
            }
        }

        public string Error { get; }
        public IDictionary<string, object> ResultDictionary { get; }
        public string RawResult { get; }
        public bool Cancelled { get; }
        public AccessToken AccessToken { get; set; }
        public string Url { get; set; }
    }
}
