namespace Facebook.Unity
{
    /// <summary>
    /// The platform the SDK is running on.
    /// </summary>
    internal enum FacebookUnityPlatform
    {
        /// <summary>
        /// The platform is unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The platform is Android.
        /// </summary>
        Android = 1,

        /// <summary>
        /// The platform is iOS.
        /// </summary>
        IOS = 2,

        /// <summary>
        /// The platform is WebGL.
        /// </summary>
        WebGL = 3,

        /// <summary>
        /// The platform is WebPlayer.
        /// </summary>
        WebPlayer = 4,
    }
}
