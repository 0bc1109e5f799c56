using AppKit;

namespace Presentation.Mac.Views.PostLogin.Helpers.Base
{
    /// <summary>
    /// A resource table that exposes its columns in display order once its view has loaded.
    /// </summary>
    public interface ITableView
    {
        NSTableColumn[] Columns { get; }
    }
}
