/*
 * Tracks the app's open windows and which one last gained focus, so that services can find a
 * window to draw on.
 */
using System.Collections.Generic;
using System.Linq;
using AppKit;


namespace Presentation.Mac.Services
{
	public class WindowsHolderService
	{
		private readonly List<NSWindow> _windows = new List<NSWindow>();
		private NSWindow _lastFocusedWindow;
		
		public void AddWindow(NSWindow window)
		{
			// Window is changed from inactive to active
			if (window.WindowController is RootSetup.BaseWindowController controller)
			{
				controller.WindowFocusChanged += OnWindowFocusChanged;
			}
			
			_windows.Add(window);
		}

		public void RemoveWindow(NSWindow window)
		{
			if (window.WindowController is RootSetup.BaseWindowController controller)
			{
				controller.WindowFocusChanged -= OnWindowFocusChanged;
			}
			
			_windows.Remove(window);
		}

		public NSWindow GetActiveOrLastWindow()
		{
			// The last focused window is used only while it is still in the list; otherwise the
			// most recently added window is returned, or null when none are held.
			return _windows.FirstOrDefault(x => x.Equals(_lastFocusedWindow)) ?? _windows.LastOrDefault();
		}

		public List<NSWindow> GetAllWindows()
		{
			// Returns the live list itself, so callers see later adds and removes.
			return _windows;
		}
		
		private void OnWindowFocusChanged(object sender, RootSetup.BaseWindowController windowController)
		{
			_lastFocusedWindow = windowController.Window;
		}
		
	}
}
