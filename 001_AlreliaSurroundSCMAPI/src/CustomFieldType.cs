namespace Alrelia.SurroundSCM.API
{
    /// <summary>
    /// The type of a custom field's value.
    /// </summary>
    public enum CustomFieldType
    {
        Unknown
    }
}
