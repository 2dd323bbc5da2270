namespace DRADANIX.Licensing
{
    /// <summary>
    /// Trial is the first member, so a licence that names no type is treated as a trial.
    /// </summary>
    public enum LicenseType
    {
        Trial,
        Standard
    }
}
