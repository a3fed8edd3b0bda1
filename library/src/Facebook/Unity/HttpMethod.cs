namespace Facebook.Unity
{
    /// <summary>
    /// Http method.
    /// </summary>
    public enum HttpMethod
    {
        /// <summary>
        /// GET method.
        /// </summary>
        GET,

        /// <summary>
        /// POST method.
        /// </summary>
        POST,

        /// <summary>
        /// DELETE method.
        /// </summary>
        DELETE,
    }
}
