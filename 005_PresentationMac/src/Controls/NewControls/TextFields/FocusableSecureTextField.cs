/*
 * An NSSecureTextField subclass that reports focus changes through events and commands, so a host
 * such as CustomTextField can react. Got focus is raised from the BecomeFirstResponder override,
 * and lost focus comes from a CustomTextFieldDelegate callback. The enter and text-changed
 * commands are only stored here. DrawRect shifts the cell down to center it vertically.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using AppKit;
using CoreGraphics;
using Foundation;
using Presentation.Mac.Helpers;

namespace Presentation.Mac.Controls.NewControls.TextFields
{
	/// <summary>
	/// Registered under this Objective-C name so native code and nibs can create it.
	/// </summary>
	[Register("FocusableCenteredSecureTextField")]
	public class FocusableCenteredSecureTextField : NSSecureTextField, IFocusable, IKeyboardEvent, ITextChanged, INotifyPropertyChanged
	{
		private System.Windows.Input.ICommand _gotFocusCommand;
		private System.Windows.Input.ICommand _lostFocusCommand;
		private System.Windows.Input.ICommand _enterButtonCommand;
		private System.Windows.Input.ICommand _textChangedCommand;

		public event EventHandler GotFocus;
		public event EventHandler LostFocus;
		
		public System.Windows.Input.ICommand GotFocusCommand
		{
			get => _gotFocusCommand;
			set
			{
				_gotFocusCommand = value;
				OnPropertyChanged();
			}
		}

		public System.Windows.Input.ICommand LostFocusCommand
		{
			get => _lostFocusCommand;
			set
			{
				_lostFocusCommand = value;
				OnPropertyChanged();
			}
		}

		public System.Windows.Input.ICommand EnterButtonCommand
		{
			get => _enterButtonCommand;
			set
			{
				_enterButtonCommand = value;
				OnPropertyChanged();
			}
		}
		
		public System.Windows.Input.ICommand TextChangedCommand
		{
			get => _textChangedCommand;
			set
			{
				_textChangedCommand = value;
				OnPropertyChanged();
			}
		}
		
		/// <summary>
		/// Both constructors run Initialize, so a field wrapped from a native handle gets the same
		/// delegate and styling.
		/// </summary>
		public FocusableCenteredSecureTextField(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		public FocusableCenteredSecureTextField()
		{
			Initialize();
		}

		private void Initialize()
		{
			// Lost-focus notifications depend on this delegate; replacing Delegate would stop
			// them.
			Delegate = new CustomTextFieldDelegate(LostFocusAction);
			UsesSingleLineMode = true;
			Bordered = false;
			BackgroundColor = NSColor.White;
			Enabled = true;
			Editable = true;
			Selectable = true;
			DrawsBackground = true;
			LineBreakMode = NSLineBreakMode.TruncatingTail;
			StringValue = string.Empty;
			// The border and focus ring are off here; the host draws its own border.
			FocusRingType = NSFocusRingType.None;
		}

		private void LostFocusAction()
		{
			LostFocus?.Invoke(this, EventArgs.Empty);
			LostFocusCommand?.Execute(null);
		}

		public override bool BecomeFirstResponder()
		{
			var response = base.BecomeFirstResponder();
			// GotFocus and GotFocusCommand fire only when the base class accepted first-responder
			// status.
			if (response)
			{
				GotFocus?.Invoke(this, EventArgs.Empty);
				GotFocusCommand?.Execute(null);
            }

			return response;
		}

		public override void DrawRect(CGRect dirtyRect)
		{
			// For example, bounds 24 tall with a 20-tall cell gives middle = 2, so the cell draws
			// at y + 2 with height 22. Base drawing is not called.
			var middle = (Bounds.Height - Cell.CellSizeForBounds(Bounds).Height) / 2;
			var rect = new CGRect(Bounds.X, Bounds.Y + middle, Bounds.Width, Bounds.Height - middle);
			Cell.DrawWithFrame(rect, this);
		}
		
		#region INotifyPropertyChanged

		/// <summary>
		/// The event property changed handler.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		
		/// <summary>
		/// Called when [property changed].
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion	
	}
}
