namespace Alrelia.SurroundSCM.API
{
    /// <summary>
    /// Which time a file gets when it is written to the working folder.
    /// </summary>
    public enum TimestampType
    {
        CurrentDate
    }
}
