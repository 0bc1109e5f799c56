namespace Presentation.Mac.Controls.NewControls.TextFields
{
    /// <summary>
    /// Which inner field CustomTextField creates: plain or secure.
    /// </summary>
    internal enum TextFieldType
    {
        Text,
        Secure
    }
}
