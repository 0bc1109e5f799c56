/*
 * Makes a group of AppKit buttons act as radio buttons, each tied to an MFA type, so that at most
 * one is on after SetState. State is read from and written to the buttons themselves rather than
 * stored separately.
 */
using Common.Enums;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;

namespace Presentation.Mac.Helpers
{
    public enum RadioButtonState
    {
        Disabled,
        Enabled
    }

    public sealed class RadioButtonController
    {
        public List<RadioButtonModel> Buttons { get; }

        public RadioButtonController(IEnumerable<RadioButtonModel> buttons)
        {
            Buttons = new List<RadioButtonModel>();
            Buttons.AddRange(buttons);
        }

        /// <summary>
        /// Returns the first button that is on, or null when none is.
        /// </summary>
        public RadioButtonModel GetEnabled() => Buttons.Where(button => button.State == RadioButtonState.Enabled).FirstOrDefault();

        /// <summary>
        /// Clears every button, then sets the one at index tag, so tag must be its position in the
        /// sequence given to the constructor. Passing Disabled leaves all buttons off, and an index
        /// outside the list throws.
        /// </summary>
        public void SetState(int tag, RadioButtonState value)
        {
            ResetAllStates();

            Buttons[tag].State = value;
        }

        public void ResetAllStates()
        {
            foreach (RadioButtonModel button in Buttons)
                button.State = RadioButtonState.Disabled;
        }
    }

    public sealed class RadioButtonModel
    {
        public readonly NSButton Button;
        public readonly MfaType ButtonType;

        public RadioButtonState State
        {
            // Only NSCellStateValue.On reads as Enabled; Off and Mixed both read as Disabled.
            get => Button.State == NSCellStateValue.On
                ? RadioButtonState.Enabled
                : RadioButtonState.Disabled;
            set => Button.State = value == RadioButtonState.Enabled
                        ? NSCellStateValue.On
                        : NSCellStateValue.Off;
        }

        public RadioButtonModel(NSButton button, MfaType type)
        {
            Button = button;
            ButtonType = type;
        }
    }
}
