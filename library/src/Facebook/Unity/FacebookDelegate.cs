namespace Facebook.Unity
{
    /// <summary>
    /// Callback delegate that is called to pass back results. May not be called synchronously.
    /// </summary>
    /// <param name="result">Result returned to caller.</param>
    /// <typeparam name="T">Result type that derives from <see cref="IResult"/>.</typeparam>
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
}
