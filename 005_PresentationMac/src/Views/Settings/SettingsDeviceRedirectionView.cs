/*
 * Shows the device redirection settings page: switches for printers, POS devices, COM ports, smart
 * cards, cameras, plug-and-play devices and clipboard, a zero trust switch with a warning panel,
 * and a collapsible grid of drive check boxes. ViewDidLoad wires the storyboard outlets to
 * handlers and pairs each Drive.All entry with a check box, then binds the switches and the
 * Drivers, HasZeroTrust and IsZeroTrustEnabled properties to the view model. Drive selection
 * travels as one string in Drivers: empty for none, "*" for all, or comma-joined keys. That string
 * is kept in step with the check boxes and the redirect-all switch in both directions. The
 * _isSelectAllRun flag mutes check box events while many boxes change at once, and
 * ViewDidDisappear detaches the handlers.
 */
using AppKit;
using Foundation;
using Presentation.Core.ViewModels.Settings;
using Presentation.Mac.Controls;
using Presentation.Mac.CustomControls;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.Extensions;
using Presentation.Mac.Helpers.MvvmCross;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Domain.Rdp;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Mac.Views;

namespace Presentation.Mac.Views.Settings
{
    /// <summary>
    /// Loaded from the Settings storyboard; the class raises PropertyChanged itself from the
    /// Drivers setter, which is the change notice for the two-way binding to SharedDrivers set up
    /// in InitializeBindings.
    /// </summary>
    [MvxFromStoryboard("Settings")]
    [Region("SETTINGS_REGION", SkipNavigation = true)]
    [Register("SettingsDeviceRedirectionView")]
    public class SettingsDeviceRedirectionView : MvxViewController<SettingsDeviceRedirectionViewModel>, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Holds the last value given, whether it came from the binding or from the check box
        /// handler.
        /// </summary>
        string _drivers;
        /// <summary>
        /// The setter stores the value first, so re-entrant calls and
        /// DriverCheckBoxOnPropertyChanged see the new value. It then makes the boxes and the
        /// redirect-all switch match that value, collapses the list when the value is empty, and
        /// raises PropertyChanged.
        /// </summary>
        public string Drivers
        {
            get => _drivers;

            set
            {
                _drivers = value;

                // Null or empty means no drives: the switch is turned off and every box is cleared
                // with events muted, so clearing them does not write a new list back into this
                // property.
                if (string.IsNullOrEmpty(_drivers))
                {
                    // If the switch reports being unchecked, its handler acts only when Drivers is
                    // "*"; _drivers is already empty here, so that handler does nothing.
                    if (RedirectAllDeviceSwitchView.IsChecked)
                    {
                        RedirectAllDeviceSwitchView.IsChecked = false;
                    }

                    SelectAllDrives(false);
                }
                else if (_drivers == "*")
                {
                    // Turning the switch on can re-enter this setter with "*" through
                    // RedirectAllDeviceSwitchViewOnPropertyChanged; checking IsChecked first means
                    // the inner call finds the switch already on and goes no further.
                    if (!RedirectAllDeviceSwitchView.IsChecked)
                    {
                        RedirectAllDeviceSwitchView.IsChecked = true;
                    }

                    SelectAllDrives(true);
                }
                else
                {
                    // For a value holding two keys, the split yields both, and the first loop
                    // unchecks every other checked box with events muted, so no partial list is
                    // written back while boxes are being cleared.
                    var drivers = _drivers.Split(',');
                    _isSelectAllRun = true;
                    foreach (var box in _driversCheckBoxes)
                    {
                        // Keys must match the dictionary keys exactly; a key with surrounding
                        // spaces, as in a list written with ", ", does not match and its box gets
                        // unchecked.
                        if (box.Value.IsChecked && !drivers.Contains(box.Key))
                        {
                            box.Value.IsChecked = false;
                        }
                    }
                    _isSelectAllRun = false;

                    foreach (var driver in drivers)
                    {
                        var driverCheckbox = _driversCheckBoxes[driver];

                        if (driverCheckbox is not null)
                        {
                            // Boxes not in the list were unchecked above; listed boxes are
                            // checked here. Checking a box runs
                            // DriverCheckBoxOnPropertyChanged, which re-enters this setter with
                            // the joined list of checked keys. Skipping boxes that are already
                            // checked keeps that from going on.
                            if (!driverCheckbox.IsChecked)
                            {
                                driverCheckbox.IsChecked = true;
                            }
                        }
                    }

                    // A list of keys means not "*", so the switch is turned off; its handler
                    // ignores this because _drivers is not "*".
                    if (RedirectAllDeviceSwitchView.IsChecked)
                    {
                        RedirectAllDeviceSwitchView.IsChecked = false;
                    }
                }

                // An empty selection folds the drive list away and clears IsDriverExpanded, so the
                // next expand-button press opens it again; a non-empty value never expands the
                // list.
                if (IsDriverExpanded && string.IsNullOrEmpty(_drivers))
                {
                    IsDriverExpanded = false;
                    DriverCollapsed();
                }

                // Raised after the UI has been updated, with the name Drivers supplied by
                // CallerMemberName; nested calls made above raise it before this outer call does.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Tracks whether the drive list is shown. Setting it alone moves nothing on screen, so
        /// each caller pairs it with DriverExpanded or DriverCollapsed.
        /// </summary>
        public bool IsDriverExpanded { get; set; }

        bool _hasZeroTrust;
        /// <summary>
        /// Each set reapplies OnZeroTrustChanged, even when the value is unchanged; the call
        /// touches outlets, so it is only valid once the view has loaded.
        /// </summary>
        public bool HasZeroTrust
        {
            get => _hasZeroTrust;
            set
            {
                _hasZeroTrust = value;
                OnZeroTrustChanged();
            }
        }

        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// Called with the native handle when the storyboard creates the controller;
        /// IsDriverExpanded starts true, so the first press of the expand button collapses the
        /// list.
        /// </summary>
        public SettingsDeviceRedirectionView(IntPtr handle) : base(handle)
        {
            IsDriverExpanded = true;
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// InitializeUI must run before InitializeBindings: applying the bindings can push view
        /// model values into Drivers and the zero trust setters, which use _driversCheckBoxes and
        /// the outlets that InitializeUI prepares.
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            InitializeUI();
            InitializeBindings();
        }

        private void InitializeUI()
        {
            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;

            SettingsView.PutViewIntoScrollView();

            // The expand button and switch handlers attached here are detached again in
            // ViewDidDisappear.
            DeviceExpandButton.Activated += DeviceExpandButtonActivated;

            ZeroTrustSwitchView.PropertyChanged += ZeroTrustSwitchViewOnPropertyChanged;
            RedirectAllDeviceSwitchView.PropertyChanged += RedirectAllDeviceSwitchViewOnPropertyChanged;

            WarningViewCloseButton.Activated += WarningViewCloseButtonOnActivated;

            // Boxes in on-screen order. The loop below pairs them by position with Drive.All, so
            // the first Drive.All entry goes to DriversPlugInLaterCheckBox and the rest follow in
            // list order; reordering this list changes which key each box stands for.
            var driverCheckboxes = new List<FenleLioCheckBox>
            {
                DriversPlugInLaterCheckBox,
                DriverACheckBox,
                DriverBCheckBox,
                DriverCCheckBox,
                DriverDCheckBox,
                DriverECheckBox,
                DriverFCheckBox,
                DriverGCheckBox,
                DriverHCheckBox,
                DriverICheckBox,
                DriverJCheckBox,
                DriverKCheckBox,
                DriverLCheckBox,
                DriverMCheckBox,
                DriverNCheckBox,
                DriverOCheckBox,
                DriverPCheckBox,
                DriverQCheckBox,
                DriverRCheckBox,
                DriverSCheckBox,
                DriverTCheckBox,
                DriverUCheckBox,
                DriverVCheckBox,
                DriverWCheckBox,
                DriverXCheckBox,
                DriverYCheckBox,
                DriverZCheckBox,
            };

            var counter = 0;
            _driversCheckBoxes = new Dictionary<string, FenleLioCheckBox>();
            // Each box gets the entry's Value as its title and is stored under the entry's Key,
            // the same key that appears in the Drivers string; a repeated key would make Add
            // throw.
            foreach (var driver in Drive.All)
            {
                var box = driverCheckboxes[counter];
                box.PropertyChanged += DriverCheckBoxOnPropertyChanged;
                box.Title = driver.Value;
                _driversCheckBoxes.Add(driver.Key, box);

                counter++;
            }

            // Gives the warning panel a thin rounded border; WantsLayer is set first so the layer
            // exists before it is styled.
            WarningView.WantsLayer = true;
            WarningView.Layer.BorderWidth = 1;
            WarningView.Layer.BorderColor = NSColor.FromRgb(0.98f, 0.6f, 0.012f).CGColor;
            WarningView.Layer.CornerRadius = 4;

            WarningLabel.Font = DesignHelper.Font.IBMPlexSans(FontType.Regular, 14);

            WarningImageView.Image = DesignHelper.Images.Warning;
        }

        /// <summary>
        /// Closing only hides the panel and sets the constraint to 24, the value OnZeroTrustChanged
        /// uses when both the warning and the zero trust label are hidden; a later
        /// OnZeroTrustChanged call can show the panel again.
        /// </summary>
        private void WarningViewCloseButtonOnActivated(object sender, EventArgs e)
        {
            WarningView.Hidden = true;
            WarningLayoutConstraint.Constant = 24;
        }

        /// <summary>
        /// Switch on sends "*", which checks every box. Switch off clears the selection only when
        /// it was "*", so when the Drivers setter turns the switch off for a partial list, that
        /// list stays in place.
        /// </summary>
        private void RedirectAllDeviceSwitchViewOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(RedirectAllDeviceSwitchView.IsChecked):
                    {
                        if (RedirectAllDeviceSwitchView.IsChecked)
                        {
                            Drivers = "*";
                        }
                        if (!RedirectAllDeviceSwitchView.IsChecked && Drivers == "*")
                        {
                            Drivers = string.Empty;
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Rebuilds the selection whenever a box changes: it collects the keys of checked boxes in
        /// dictionary order and writes them to Drivers, unless a batch change is in progress. With
        /// all 27 boxes checked it sends "*"; with two checked it sends their keys joined by a
        /// comma; with none checked it sends an empty string.
        /// </summary>
        private void DriverCheckBoxOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(FenleLioCheckBox.IsChecked):
                    {
                        var list = new List<string>();
                        var checkedBoxes = _driversCheckBoxes.Where(cb => cb.Value.IsChecked);
                        foreach (var checkedBox in checkedBoxes)
                        {
                            list.Add(checkedBox.Key);
                        }

                        // Counts the same boxes as list, so count equals list.Count; 27 is the
                        // number of boxes in the list built in InitializeUI.
                        var count = _driversCheckBoxes.Count(cb => cb.Value.IsChecked);

                        // _isSelectAllRun is true during SelectAllDrives and during the unchecking
                        // loop in the Drivers setter, where each change would otherwise write a
                        // half-done list back into Drivers.
                        if (!_isSelectAllRun)
                        {
                            Drivers = count == 27 ? "*" : string.Join(",", list);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Detaches the handlers attached in InitializeUI so that changes made after the view
        /// leaves do not reach this controller; the bindings are left as they are.
        /// </summary>
        public override void ViewDidDisappear()
        {
            ZeroTrustSwitchView.PropertyChanged -= ZeroTrustSwitchViewOnPropertyChanged;
            DeviceExpandButton.Activated -= DeviceExpandButtonActivated;
            RedirectAllDeviceSwitchView.PropertyChanged -= RedirectAllDeviceSwitchViewOnPropertyChanged;

            foreach (var driverCheckbox in _driversCheckBoxes)
            {
                driverCheckbox.Value.PropertyChanged -= DriverCheckBoxOnPropertyChanged;
            }

            base.ViewDidDisappear();
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Zero trust on disables every direct NSControl child of SettingsView except the zero
        /// trust switch and its label, and zero trust off enables them again. Controls nested
        /// inside other subviews are not reached by this loop.
        /// </summary>
        private void ZeroTrustSwitchViewOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(SwitchView.IsChecked):
                    {
                        var views = SettingsView.Subviews.Where(t => t is NSControl);
                        foreach (var view in views)
                        {
                            if (view == ZeroTrustSwitchView || view == ZeroTrustLabelView)
                            {
                                continue;
                            }
                            (view as NSControl).Enabled = !ZeroTrustSwitchView.IsChecked;
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Flips the flag first, then applies the layout that matches its new value.
        /// </summary>
        private void DeviceExpandButtonActivated(object sender, EventArgs e)
        {
            IsDriverExpanded = !IsDriverExpanded;

            if (IsDriverExpanded)
            {
                DriverExpanded();
            }
            else
            {
                DriverCollapsed();
            }
        }

        /// <summary>
        /// Sets the constraint to 236 to make room for the grid, shows every box, and switches the
        /// button image to the left arrow.
        /// </summary>
        private void DriverExpanded()
        {
            DeviceExpandButton.Image = NSImage.ImageNamed(NSImageName.GoLeftTemplate);
            DriversExpandLayoutConstraint.Constant = 236;

            DriversPlugInLaterCheckBox.Hidden = false;

            foreach (var driverCheckbox in _driversCheckBoxes)
            {
                driverCheckbox.Value.Hidden = false;
            }
        }

        /// <summary>
        /// The exact reverse of DriverExpanded: the constraint goes to 8, the boxes are hidden and
        /// the button shows the right arrow.
        /// </summary>
        private void DriverCollapsed()
        {
            DeviceExpandButton.Image = NSImage.ImageNamed(NSImageName.GoRightTemplate);
            DriversExpandLayoutConstraint.Constant = 8;

            DriversPlugInLaterCheckBox.Hidden = true;

            foreach (var driverCheckbox in _driversCheckBoxes)
            {
                driverCheckbox.Value.Hidden = true;
            }
        }

        /// <summary>
        /// Two-way bindings let the switches and Drivers update the view model and receive its
        /// changes back. HasZeroTrust and IsZeroTrustEnabled are bound without TwoWay and carry
        /// values into the view. ZeroTrustSwitchView and this view's IsZeroTrustEnabled both bind
        /// to the same view model property.
        /// </summary>
        private void InitializeBindings()
        {
            var set = CreateBindingSet();
            set.Bind(ZeroTrustSwitchView).For(view => view.IsChecked).To(vm => vm.IsZeroTrustEnabled).TwoWay();
            set.Bind(RedirectPrinterSwitchView).For(view => view.IsChecked).To(vm => vm.RedirectPrinters).TwoWay();
            set.Bind(RedirectPOSDeviceSwitchView).For(view => view.IsChecked).To(vm => vm.RedirectPOSDevices).TwoWay();
            set.Bind(RedirectCOMPortsSwitchView).For(view => view.IsChecked).To(vm => vm.RedirectCOMDevices).TwoWay();
            set.Bind(RedirectSmartcardSwitchView).For(view => view.IsChecked).To(vm => vm.RedirectSmartCards).TwoWay();
            set.Bind(RedirectCamerasSwitchView).For(view => view.IsChecked).To(vm => vm.RedirectCameras).TwoWay();
            set.Bind(RedirectPlugAndPlayDevicesSwitchView).For(view => view.IsChecked).To(vm => vm.RedirectPlugAndPlayDevices).TwoWay();
            set.Bind(RedirectClipboardSwitchView).For(view => view.IsChecked).To(vm => vm.RedirectClipboard).TwoWay();
            set.Bind(this).For(view => view.Drivers).To(vm => vm.SharedDrivers).TwoWay();
            set.Bind(this).For(view => view.HasZeroTrust).To(vm => vm.HasZeroTrust);
            set.Bind(this).For(view => view.IsZeroTrustEnabled).To(vm => vm.IsZeroTrustEnabled);
            set.Apply();
        }

        private bool _isZeroTrustEnabled;
        /// <summary>
        /// Set through the binding; each set reruns OnZeroTrustChanged.
        /// </summary>
        public bool IsZeroTrustEnabled
        {
            get => _isZeroTrustEnabled;
            set
            {
                _isZeroTrustEnabled = value;
                OnZeroTrustChanged();
            }
        }


        /// <summary>
        /// With HasZeroTrust, the switch and label are shown and the warning is hidden. Without it,
        /// the switch is hidden but still set from ViewModel.IsZeroTrustEnabled, so its change
        /// handler can still disable the other controls, and the warning shows whenever that value
        /// is true. The constraint is 24 only when both the warning and the label are hidden,
        /// otherwise 100.
        /// </summary>
        private void OnZeroTrustChanged()
        {
            if (HasZeroTrust)
            {
                WarningView.Hidden = true;
                ZeroTrustLabelView.Hidden = false;
                ZeroTrustSwitchView.Hidden = false;
            }
            else
            {
                WarningView.Hidden = !ViewModel.IsZeroTrustEnabled;
                ZeroTrustLabelView.Hidden = true;
                ZeroTrustSwitchView.Hidden = true;
                ZeroTrustSwitchView.IsChecked = ViewModel.IsZeroTrustEnabled;
            }

            WarningLayoutConstraint.Constant = WarningView.Hidden && ZeroTrustLabelView.Hidden ? 24 : 100;
        }

        /// <summary>
        /// Set while the code changes many boxes at once, so DriverCheckBoxOnPropertyChanged does
        /// not write each intermediate state back into Drivers.
        /// </summary>
        private bool _isSelectAllRun;
        /// <summary>
        /// Maps each Drive.All key to its box; it is filled in InitializeUI and is null until
        /// ViewDidLoad runs.
        /// </summary>
        private Dictionary<string, FenleLioCheckBox> _driversCheckBoxes;

        /// <summary>
        /// Sets every box to value with events muted; no list is built from the boxes, so the
        /// caller is responsible for the Drivers value.
        /// </summary>
        private void SelectAllDrives(bool value)
        {
            _isSelectAllRun = true;

            foreach (var driver in _driversCheckBoxes)
            {
                driver.Value.IsChecked = value;
            }

            _isSelectAllRun = false;
        }
        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the Drivers setter raises
        /// "Drivers".
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Outlets

        /// <summary>
        /// Outlets are connected from the storyboard by their registered names and are null until
        /// the view loads.
        /// </summary>
        [Outlet]
        private NSButton DeviceExpandButton { get; set; }

        [Outlet]
        private FenleLioCheckBox DriverACheckBox { get; set; }

        [Outlet]
        private FenleLioCheckBox DriverBCheckBox { get; set; }

        [Outlet]
        private FenleLioCheckBox DriverCCheckBox { get; set; }

        [Outlet]
        private FenleLioCheckBox DriverDCheckBox { get; set; }

        [Outlet]
        private FenleLioCheckBox DriverECheckBox { get; set; }

        [Outlet]
        private FenleLioCheckBox DriverFCheckBox { get; set; }

        [Outlet]
        private FenleLioCheckBox DriverGCheckBox { get; set; }

        [Outlet]
        private FenleLioCheckBox DriverHCheckBox { get; set; }

        [Outlet]
        private FenleLioCheckBox DriverICheckBox { get; set; }

        [Outlet]
        private FenleLioCheckBox DriverJCheckBox { get; set; }

        [Outlet]
        private FenleLioCheckBox DriverKCheckBox { get; set; }

        [Outlet]
        private FenleLioCheckBox DriverLCheckBox { get; set; }

        [Outlet]
        private FenleLioCheckBox DriverMCheckBox { get; set; }

        [Outlet]
        private FenleLioCheckBox DriverNCheckBox { get; set; }

        [Outlet]
        private FenleLioCheckBox DriverOCheckBox { get; set; }

        [Outlet]
        private FenleLioCheckBox DriverPCheckBox { get; set; }

        [Outlet]
        private FenleLioCheckBox DriverQCheckBox { get; set; }

        [Outlet]
        private FenleLioCheckBox DriverRCheckBox { get; set; }

        [Outlet]
        private FenleLioCheckBox DriverSCheckBox { get; set; }

        /// <summary>
        /// Set to 236 when the drive list is expanded and to 8 when it is collapsed.
        /// </summary>
        [Outlet]
        private NSLayoutConstraint DriversExpandLayoutConstraint { get; set; }

        [Outlet]
        private FenleLioCheckBox DriversPlugInLaterCheckBox { get; set; }

        [Outlet]
        private FenleLioCheckBox DriverTCheckBox { get; set; }

        [Outlet]
        private FenleLioCheckBox DriverUCheckBox { get; set; }

        [Outlet]
        private FenleLioCheckBox DriverVCheckBox { get; set; }

        [Outlet]
        private FenleLioCheckBox DriverWCheckBox { get; set; }

        [Outlet]
        private FenleLioCheckBox DriverXCheckBox { get; set; }

        [Outlet]
        private FenleLioCheckBox DriverYCheckBox { get; set; }

        [Outlet]
        private FenleLioCheckBox DriverZCheckBox { get; set; }

        /// <summary>
        /// Its IsChecked follows whether Drivers is "*", kept in step by the Drivers setter and
        /// RedirectAllDeviceSwitchViewOnPropertyChanged.
        /// </summary>
        [Outlet]
        private SwitchView RedirectAllDeviceSwitchView { get; set; }

        [Outlet]
        private SwitchView RedirectCamerasSwitchView { get; set; }

        [Outlet]
        private SwitchView RedirectClipboardSwitchView { get; set; }

        [Outlet]
        private SwitchView RedirectCOMPortsSwitchView { get; set; }

        [Outlet]
        private SwitchView RedirectPlugAndPlayDevicesSwitchView { get; set; }

        [Outlet]
        private SwitchView RedirectPOSDeviceSwitchView { get; set; }

        [Outlet]
        private SwitchView RedirectPrinterSwitchView { get; set; }

        [Outlet]
        private SwitchView RedirectSmartcardSwitchView { get; set; }

        [Outlet]
        private NSView SettingsView { get; set; }

        [Outlet]
        private NSImageView WarningImageView { get; set; }

        [Outlet]
        private NSTextField WarningLabel { get; set; }

        /// <summary>
        /// Set to 24 or 100 by OnZeroTrustChanged and to 24 by the warning close button.
        /// </summary>
        [Outlet]
        private NSLayoutConstraint WarningLayoutConstraint { get; set; }

        [Outlet]
        private NSView WarningView { get; set; }

        [Outlet]
        private NSButton WarningViewCloseButton { get; set; }

        [Outlet]
        private SettingsLabelView ZeroTrustLabelView { get; set; }

        /// <summary>
        /// Bound two-way to IsZeroTrustEnabled and hidden while HasZeroTrust is false.
        /// </summary>
        [Outlet]
        private SwitchView ZeroTrustSwitchView { get; set; }

        /// <summary>
        /// Disposes each outlet's managed wrapper and sets it to null; the null checks make a
        /// repeated call do nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (DeviceExpandButton != null)
            {
                DeviceExpandButton.Dispose();
                DeviceExpandButton = null;
            }

            if (DriverACheckBox != null)
            {
                DriverACheckBox.Dispose();
                DriverACheckBox = null;
            }

            if (DriverBCheckBox != null)
            {
                DriverBCheckBox.Dispose();
                DriverBCheckBox = null;
            }

            if (DriverCCheckBox != null)
            {
                DriverCCheckBox.Dispose();
                DriverCCheckBox = null;
            }

            if (DriverDCheckBox != null)
            {
                DriverDCheckBox.Dispose();
                DriverDCheckBox = null;
            }

            if (DriverECheckBox != null)
            {
                DriverECheckBox.Dispose();
                DriverECheckBox = null;
            }

            if (DriverFCheckBox != null)
            {
                DriverFCheckBox.Dispose();
                DriverFCheckBox = null;
            }

            if (DriverGCheckBox != null)
            {
                DriverGCheckBox.Dispose();
                DriverGCheckBox = null;
            }

            if (DriverHCheckBox != null)
            {
                DriverHCheckBox.Dispose();
                DriverHCheckBox = null;
            }

            if (DriverICheckBox != null)
            {
                DriverICheckBox.Dispose();
                DriverICheckBox = null;
            }

            if (DriverJCheckBox != null)
            {
                DriverJCheckBox.Dispose();
                DriverJCheckBox = null;
            }

            if (DriverKCheckBox != null)
            {
                DriverKCheckBox.Dispose();
                DriverKCheckBox = null;
            }

            if (DriverLCheckBox != null)
            {
                DriverLCheckBox.Dispose();
                DriverLCheckBox = null;
            }

            if (DriverMCheckBox != null)
            {
                DriverMCheckBox.Dispose();
                DriverMCheckBox = null;
            }

            if (DriverNCheckBox != null)
            {
                DriverNCheckBox.Dispose();
                DriverNCheckBox = null;
            }

            if (WarningImageView != null)
            {
                WarningImageView.Dispose();
                WarningImageView = null;
            }

            if (WarningLabel != null)
            {
                WarningLabel.Dispose();
                WarningLabel = null;
            }

            if (DriverOCheckBox != null)
            {
                DriverOCheckBox.Dispose();
                DriverOCheckBox = null;
            }

            if (DriverPCheckBox != null)
            {
                DriverPCheckBox.Dispose();
                DriverPCheckBox = null;
            }

            if (DriverQCheckBox != null)
            {
                DriverQCheckBox.Dispose();
                DriverQCheckBox = null;
            }

            if (DriverRCheckBox != null)
            {
                DriverRCheckBox.Dispose();
                DriverRCheckBox = null;
            }

            if (DriverSCheckBox != null)
            {
                DriverSCheckBox.Dispose();
                DriverSCheckBox = null;
            }

            if (DriversExpandLayoutConstraint != null)
            {
                DriversExpandLayoutConstraint.Dispose();
                DriversExpandLayoutConstraint = null;
            }

            if (DriversPlugInLaterCheckBox != null)
            {
                DriversPlugInLaterCheckBox.Dispose();
                DriversPlugInLaterCheckBox = null;
            }

            if (DriverTCheckBox != null)
            {
                DriverTCheckBox.Dispose();
                DriverTCheckBox = null;
            }

            if (DriverUCheckBox != null)
            {
                DriverUCheckBox.Dispose();
                DriverUCheckBox = null;
            }

            if (DriverVCheckBox != null)
            {
                DriverVCheckBox.Dispose();
                DriverVCheckBox = null;
            }

            if (DriverWCheckBox != null)
            {
                DriverWCheckBox.Dispose();
                DriverWCheckBox = null;
            }

            if (DriverXCheckBox != null)
            {
                DriverXCheckBox.Dispose();
                DriverXCheckBox = null;
            }

            if (DriverYCheckBox != null)
            {
                DriverYCheckBox.Dispose();
                DriverYCheckBox = null;
            }

            if (DriverZCheckBox != null)
            {
                DriverZCheckBox.Dispose();
                DriverZCheckBox = null;
            }

            if (RedirectAllDeviceSwitchView != null)
            {
                RedirectAllDeviceSwitchView.Dispose();
                RedirectAllDeviceSwitchView = null;
            }

            if (RedirectCamerasSwitchView != null)
            {
                RedirectCamerasSwitchView.Dispose();
                RedirectCamerasSwitchView = null;
            }

            if (RedirectClipboardSwitchView != null)
            {
                RedirectClipboardSwitchView.Dispose();
                RedirectClipboardSwitchView = null;
            }

            if (RedirectCOMPortsSwitchView != null)
            {
                RedirectCOMPortsSwitchView.Dispose();
                RedirectCOMPortsSwitchView = null;
            }

            if (RedirectPlugAndPlayDevicesSwitchView != null)
            {
                RedirectPlugAndPlayDevicesSwitchView.Dispose();
                RedirectPlugAndPlayDevicesSwitchView = null;
            }

            if (RedirectPOSDeviceSwitchView != null)
            {
                RedirectPOSDeviceSwitchView.Dispose();
                RedirectPOSDeviceSwitchView = null;
            }

            if (RedirectPrinterSwitchView != null)
            {
                RedirectPrinterSwitchView.Dispose();
                RedirectPrinterSwitchView = null;
            }

            if (RedirectSmartcardSwitchView != null)
            {
                RedirectSmartcardSwitchView.Dispose();
                RedirectSmartcardSwitchView = null;
            }

            if (SettingsView != null)
            {
                SettingsView.Dispose();
                SettingsView = null;
            }

            if (WarningLayoutConstraint != null)
            {
                WarningLayoutConstraint.Dispose();
                WarningLayoutConstraint = null;
            }

            if (WarningView != null)
            {
                WarningView.Dispose();
                WarningView = null;
            }

            if (WarningViewCloseButton != null)
            {
                WarningViewCloseButton.Dispose();
                WarningViewCloseButton = null;
            }

            if (ZeroTrustLabelView != null)
            {
                ZeroTrustLabelView.Dispose();
                ZeroTrustLabelView = null;
            }

            if (ZeroTrustSwitchView != null)
            {
                ZeroTrustSwitchView.Dispose();
                ZeroTrustSwitchView = null;
            }
        }

        #endregion
    }
}
