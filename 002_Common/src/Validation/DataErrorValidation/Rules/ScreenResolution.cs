/*
 * Names the two screen dimensions, width and height.
 */
namespace Common.Validation.DataErrorValidation.Rules
{
    public enum ScreenResolution
    {
        Width,
        Height
    }
}
