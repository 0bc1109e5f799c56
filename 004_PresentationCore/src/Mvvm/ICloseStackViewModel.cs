namespace Presentation.Core.Mvvm
{
    /// <summary>
    /// Marks a view model that is kept on the navigation service's close stack while it is open,
    /// so that a flow can close all its screens at once.
    /// </summary>
    public interface ICloseStackViewModel
    {
    }
}
