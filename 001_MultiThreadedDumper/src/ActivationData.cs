namespace MultiThreadedDumper
{
    /// <summary>
    /// Both constants are compile-time values, so callers embed them at build; changing the
    /// credentials means rebuilding every assembly that reads them, not just this one.
    /// </summary>
    public sealed class ActivationData
    {
        #region Activation Key constants

        // Enter here the parameter information sent to you after purchase
        ///<summary>User identification information</summary>
        ///<remarks>Enter here the user information sent to you after purchase.</remarks>
        public const string userInfo = "YOUR_USER_INFO";

        // Enter the key string sent to you after purchase
        /// <summary>User signature string</summary>
        /// <remarks>Enter here the signature string sent to you after purchase</remarks>
        public const string userSignature = "YOUR_USER_SIGNATURE";

        #endregion
    }
}
