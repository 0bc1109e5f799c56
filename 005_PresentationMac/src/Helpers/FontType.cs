namespace Presentation.Mac.Helpers
{
    /// <summary>
    /// Weights of the bundled IBM Plex Sans faces; DesignHelper.Font maps each to its font name.
    /// </summary>
    public enum FontType
    {
        Light,
        Regular,
        Medium,
        SemiBold,
        Bold
    }
}
