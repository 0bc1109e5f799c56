// Stand-in for Xamarin.Mac: context menus. Items are kept in order with their Activated handlers; choosing one (UserInput) raises it.
using System;
using System.Collections.Generic;
using Foundation;

namespace AppKit
{
    public class NSMenu : NSObject
    {
        private readonly List<NSMenuItem> _items = new List<NSMenuItem>();

        public NSMenu() { }

        public NSMenuItem[] Items => _items.ToArray();

        public void AddItem(NSMenuItem newItem)
        {
            _items.Add(newItem);
        }
    }

    public class NSMenuItem : NSObject
    {
        public NSMenuItem(string title, EventHandler handler)
        {
            Title = title;
            if (handler != null) Activated += handler;
        }

        public event EventHandler Activated;

        internal void Activate() => Activated?.Invoke(this, EventArgs.Empty);

        public string Title { get; set; }
        public NSImage Image { get; set; }
    }
}
