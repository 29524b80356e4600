namespace ProMISe
{
    /// <summary>
    /// Whether the next resume may show the app-update prompt.
    /// </summary>
    public enum UpdateAlert
    {
        Show,
        Hide,
        HideForPermission
    }
}
