namespace TaldaRio.HTTP {
    /// <summary>
    /// Verbs of the game host's REST API. WWW only sends GET and POST, so other verbs go as a POST with the
    /// X-HTTP-Method-Override header.
    /// </summary>
    public enum HttpMethod {
        GET,
        POST,
        PUT,
        DELETE
    }
}
