namespace Alrelia.SurroundSCM.API
{
    /// <summary>
    /// Whether keywords are expanded in a file's contents.
    /// </summary>
    public enum ExpandKeywordsType
    {
        ServerDefault
    }
}
