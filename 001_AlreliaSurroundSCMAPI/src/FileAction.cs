namespace Alrelia.SurroundSCM.API
{
    /// <summary>
    /// The kind of change a history entry records; AllActions selects every kind.
    /// </summary>
    public enum FileAction
    {
        AllActions
    }
}
