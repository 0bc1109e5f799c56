// Stand-in for Xamarin.Mac: NSAlert. RunModal shows the alert (a line in the log) and runs the main loop until the
// user chooses a button (UserInput.ChooseAlertButton); it returns that button's code (First = 1000, Second = 1001 ...).
using System.Collections.Generic;
using System.Linq;
using Foundation;

namespace AppKit
{
    /// <summary>
    /// Keeps the open alert in the static Shown, restoring the previous one when RunModal returns
    /// so nested alerts unwind; Choose stores a button's tag and wakes RunModal's nested loop.
    /// </summary>
    public class NSAlert : NSObject
    {
        private readonly List<NSButton> _buttons = new List<NSButton>();
        private nint? _response;

        internal static NSAlert Shown { get; private set; }

        public NSAlertStyle AlertStyle { get; set; } = NSAlertStyle.Warning;
        public string MessageText { get; set; } = string.Empty;
        public string InformativeText { get; set; } = string.Empty;
        public NSImage Icon { get; set; }
        public NSButton[] Buttons => _buttons.ToArray();

        public NSButton AddButton(string title)
        {
            var button = new NSButton { Title = title, Tag = (nint)(1000 + _buttons.Count) };
            _buttons.Add(button);
            return button;
        }

        public nint RunModal()
        {
            NSApplication.EnsureUIThread();
            if (_buttons.Count == 0) AddButton("OK");
            var previous = Shown;
            Shown = this;
            _response = null;
            ScreenLog.Write("alert", "shown", $"{MessageText} | {InformativeText} [{string.Join(", ", _buttons.Select(b => b.Title))}]");
            MainLoop.Run(() => _response.HasValue);
            Shown = previous;
            ScreenLog.Write("alert", "closed", $"{MessageText} -> {_buttons.FirstOrDefault(b => b.Tag == _response)?.Title}");
            return _response ?? (nint)(long)NSAlertButtonReturn.First;
        }

        internal void Choose(int index)
        {
            _response = _buttons[index].Tag;
            MainLoop.Wake();
        }
    }

    public enum NSAlertStyle : ulong
    {
        Warning = 0,
        Informational = 1,
        Critical = 2,
    }

    public enum NSAlertButtonReturn : long
    {
        First = 1000,
        Second = 1001,
        Third = 1002,
    }
}
