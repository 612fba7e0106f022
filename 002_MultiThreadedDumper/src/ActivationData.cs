/// <summary>
/// Holds the two constants passed to odActivate before the SDK is initialized.
/// </summary>
public sealed class ActivationData
{
    public const string userInfo = "YOUR_ACTIVATION_USER_INFO";
    public const string userSignature = "YOUR_ACTIVATION_USER_SIGNATURE";

}
