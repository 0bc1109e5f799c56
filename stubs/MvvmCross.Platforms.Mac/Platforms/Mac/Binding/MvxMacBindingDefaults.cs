// Stand-in for MvvmCross's Mac binding builder: the default binding property of AppKit controls (a button's click runs
// a command, a text field's text) and the AppKit events by which a control reports a change of a property the user
// edits (a text field's typing and end of editing, a check box's click).
using System;
using System.Collections.Generic;
using AppKit;
using MvvmCross.Binding.BindingContext;

namespace MvvmCross.Platforms.Mac.Binding
{
    internal static class MvxMacBindingDefaults
    {
        public static void FillBindingNames(IMvxBindingNameRegistry registry)
        {
            registry.AddOrOverwrite(typeof(NSButton), nameof(NSButton.Activated));
            registry.AddOrOverwrite(typeof(NSTextField), nameof(NSTextField.StringValue));
        }

        public static IEnumerable<string> ChangeEvents(Type targetType, string propertyName)
        {
            if (typeof(NSTextField).IsAssignableFrom(targetType) && propertyName == nameof(NSTextField.StringValue))
                return new[] { nameof(NSTextField.Changed), nameof(NSTextField.EditingEnded) };
            if (typeof(NSButton).IsAssignableFrom(targetType) && propertyName == nameof(NSButton.State))
                return new[] { nameof(NSButton.Activated) };
            return new[] { propertyName + "Changed" };
        }
    }
}
