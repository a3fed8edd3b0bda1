namespace Facebook.Unity
{
    using System;

    /// <summary>
    /// Delegate used to pause or resume the game when dialogs are shown or hidden.
    /// </summary>
    public delegate void  HideUnityDelegate(bool isUnityShown);
}
