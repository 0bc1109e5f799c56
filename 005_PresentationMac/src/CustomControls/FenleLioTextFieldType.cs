namespace Presentation.Mac.CustomControls
{
    /// <summary>
    /// Kind of inner field FenleLioTextField builds. The value is exported to Interface Builder, so
    /// the order of the members must stay as it is.
    /// </summary>
    public enum FenleLioTextFieldType
    {
        Text,
        Password,
        ComboBox,
        ComboBox2,
        Simple
    }
}
