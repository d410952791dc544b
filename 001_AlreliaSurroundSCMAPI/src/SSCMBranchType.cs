namespace Alrelia.SurroundSCM.API
{
    /// <summary>
    /// The kind of a branch.
    /// </summary>
    public enum SSCMBranchType
    {
        Baseline
    }
}
