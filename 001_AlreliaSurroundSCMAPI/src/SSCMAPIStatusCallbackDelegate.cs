namespace Alrelia.SurroundSCM.API
{
    /// <summary>
    /// Receives the server's status messages (Module1.InvokeStatusCallback).
    /// </summary>
    public delegate void SSCMAPIStatusCallbackDelegate(string message);
}
