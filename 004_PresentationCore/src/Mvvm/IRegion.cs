namespace Presentation.Core.Mvvm
{
    /// <summary>
    /// Marks a view model shown inside a region of a shell window rather than in a window of its
    /// own; the presenter closes it by removing it from that region.
    /// </summary>
    public interface IRegion
    {
    }
}
