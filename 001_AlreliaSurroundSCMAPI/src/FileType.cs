namespace Alrelia.SurroundSCM.API
{
    /// <summary>
    /// How the server stores a file's contents.
    /// </summary>
    public enum FileType
    {
        AutoDetect
    }
}
