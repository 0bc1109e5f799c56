// Stand-in for Xamarin.Mac, its entry for runs and tests: one method a kind of a person's input. Each runs on the main
// thread and reaches the code the way AppKit delivers that input (pointer moving in, mouse down/up, gesture
// recognizers, field editor changes, the table's selection path, an alert's button). Input can only reach what is on
// the screen: a view in a visible window, not hidden, not behind a sheet or an alert.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public static class UserInput
    {
        private static readonly List<NSTrackingArea> PointerInside = new List<NSTrackingArea>();

        // A click with the mouse on the view (a button, a control, any view with a click gesture recognizer).
        public static void Click(NSView view) => MainLoop.SendInput(() =>
        {
            var window = PrepareInput(view);
            var location = Center(view);
            var recognizers = RecognizersFor(view);
            if (recognizers.Count > 0)
            {
                foreach (var r in recognizers) r.Click();
                return;
            }
            var down = NSEvent.RunMonitors(new NSEvent(NSEventType.LeftMouseDown, location, window, 1));
            if (down != null) view.MouseDown(down);
            var up = NSEvent.RunMonitors(new NSEvent(NSEventType.LeftMouseUp, location, window, 1));
            if (up != null) view.MouseUp(up);
        });

        // The pointer moves over the view (hover): tracking areas there are entered, those elsewhere exited.
        public static void MoveMouseOver(NSView view) => MainLoop.SendInput(() => PrepareInput(view));

        // Typing into a text field: it takes focus and what it held is replaced (as after select-all); then each
        // character goes to the field that has the focus at that moment (code may move it on a change), and each
        // change reaches the delegate and the Changed event.
        public static void TypeText(NSTextField field, string text) => MainLoop.SendInput(() =>
        {
            var window = PrepareInput(field);
            if (window.FirstResponder != field && !window.MakeFirstResponder(field)) return;
            if (!field.Editable || !field.Enabled) return;
            text ??= string.Empty;
            if (text.Length == 0 && field.StringValue.Length > 0) field.UserChangedText(string.Empty);
            for (var i = 0; i < text.Length; i++)
            {
                var target = i == 0 ? field : window.FirstResponder as NSTextField;
                if (target == null || !target.Editable || !target.Enabled) return;
                target.UserChangedText((i == 0 ? string.Empty : target.StringValue) + text[i]);
            }
        });

        // A key command in the focused field: "insertNewline:" (Return), "insertTab:", "deleteBackward:", "cancelOperation:" (Esc).
        public static void PressKey(NSTextField field, string commandSelector) => MainLoop.SendInput(() =>
        {
            var window = PrepareInput(field);
            if (window.FirstResponder != field && !window.MakeFirstResponder(field)) return;
            field.DoCommand(commandSelector);
        });

        public static void PressEnter(NSTextField field) => PressKey(field, "insertNewline:");

        // A click on a row of a table.
        public static void ChooseRow(NSTableView table, nint row) => MainLoop.SendInput(() =>
        {
            PrepareInput(table);
            var rowView = table.GetRowView(row, true);
            if (rowView != null) Hover(rowView);
            table.UserClickedRow(row);
        });

        // A right-click on a row of a table and a choice, by its title, in the context menu that opens.
        public static void ChooseRowMenuItem(NSTableView table, nint row, string title) => MainLoop.SendInput(() =>
        {
            PrepareInput(table);
            if (row < 0 || row >= table.RowCount) throw new ArgumentOutOfRangeException(nameof(row), $"The table has {table.RowCount} rows.");
            var item = table.Menu?.Items.FirstOrDefault(i => i.Title == title) ?? throw new InvalidOperationException($"The table has no menu item '{title}'.");
            table.ClickedRow = row;
            try { item.Activate(); }
            finally { table.ClickedRow = -1; }
        });

        // A button of the alert now on screen (NSAlert.RunModal), by its title.
        public static void ChooseAlertButton(string title) => MainLoop.SendInput(() =>
        {
            var alert = NSAlert.Shown ?? throw new InvalidOperationException("No alert is on the screen.");
            var index = Array.FindIndex(alert.Buttons, b => b.Title == title);
            if (index < 0) throw new ArgumentException($"The alert has no button '{title}'.", nameof(title));
            alert.Choose(index);
        });

        // The close button in the window's title bar.
        public static void CloseWindow(NSWindow window) => MainLoop.SendInput(() =>
        {
            if (!window.IsVisible) throw new InvalidOperationException("The window is not on the screen.");
            window.PerformClose(null);
        });

        // The minimise button in the window's title bar, and the window's icon in the Dock that brings it back.
        public static void MiniaturizeWindow(NSWindow window) => MainLoop.SendInput(() =>
        {
            if (!window.IsVisible) throw new InvalidOperationException("The window is not on the screen.");
            window.Miniaturize(null);
        });

        public static void DeminiaturizeWindow(NSWindow window) => MainLoop.SendInput(() => window.Deminiaturize(null));

        // The Mac goes to sleep (the lid is closed, or Sleep is chosen): the workspace posts its will-sleep notice.
        public static void SystemSleep() => MainLoop.SendInput(() =>
            NSWorkspace.SharedWorkspace.NotificationCenter.PostNotificationName(NSWorkspace.WillSleepNotification, NSWorkspace.SharedWorkspace));

        // A document opened with the application while it runs (a double-click in Finder).
        public static void OpenFile(string path) => MainLoop.SendInput(() => NSApplication.SharedApplication.OpenFiles(new[] { Path.GetFullPath(path) }));

        // An action message from a control or menu item that exists only in a nib (e.g. "CancelAction:"), sent to the
        // target or, without one, up the responder chain. Returns whether something handled it.
        public static bool SendAction(string selector, NSObject target = null)
        {
            var handled = false;
            MainLoop.SendInput(() => handled = ObjCDispatch.SendAction(selector, target, null));
            return handled;
        }

        private static NSWindow PrepareInput(NSView view)
        {
            var window = view?.Window;
            if (window == null || !window.IsVisible || view.HiddenOrHasHiddenAncestor)
                throw new InvalidOperationException($"{view?.GetType().Name ?? "The view"} is not on the screen, so no input can reach it.");
            if (window.Sheets.Length > 0 || NSAlert.Shown != null)
                throw new InvalidOperationException($"{view.GetType().Name} is behind a sheet or an alert, which takes the input first.");
            foreach (var popover in NSPopover.OpenPopovers)
                if (popover.Behavior != NSPopoverBehavior.ApplicationDefined && !popover.Contains(view))
                    popover.Close();
            if (window.SheetParent == null && !window.IsKeyWindow) window.MakeKeyWindow();
            Hover(view);
            return window;
        }

        private static void Hover(NSView view)
        {
            var areas = new List<NSTrackingArea>();
            for (var v = view; v != null; v = v.Superview)
                areas.AddRange(v.TrackingAreas().Where(a => a.Options.HasFlag(NSTrackingAreaOptions.MouseEnteredAndExited)));
            var location = Center(view);
            foreach (var left in PointerInside.Except(areas).ToList())
            {
                PointerInside.Remove(left);
                (left.Owner as NSResponder)?.MouseExited(new NSEvent(NSEventType.MouseExited, location, view.Window, 0, left));
            }
            NSEvent.RunMonitors(new NSEvent(NSEventType.MouseMoved, location, view.Window));
            foreach (var entered in areas.Except(PointerInside).Reverse().ToList())
            {
                PointerInside.Add(entered);
                (entered.Owner as NSResponder)?.MouseEntered(new NSEvent(NSEventType.MouseEntered, location, view.Window, 0, entered));
            }
        }

        private static List<NSClickGestureRecognizer> RecognizersFor(NSView view)
        {
            for (var v = view; v != null; v = v.Superview)
            {
                var found = v.GestureRecognizers.OfType<NSClickGestureRecognizer>().Where(r => r.Enabled).ToList();
                if (found.Count > 0) return found;
            }
            return new List<NSClickGestureRecognizer>();
        }

        private static CGPoint Center(NSView view)
        {
            var origin = view.OriginInWindow();
            return new CGPoint(origin.X + view.Frame.Width / 2, origin.Y + view.Frame.Height / 2);
        }
    }
}
