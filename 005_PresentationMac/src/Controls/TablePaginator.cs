/*
 * A pager control for AppKit tables: seven numbered page slots, three items-per-page choices,
 * previous/next buttons and two colored indicator bars that slide under the selected choices. The
 * nib-loading constructor pulls in the layout, and AwakeFromNib gathers the outlets into lists,
 * wires the click handlers and builds the indicator constraints. Setting TotalPages or CurrentPage
 * relabels the slots through OnPageChanges. A click parses the slot title, updates CurrentPage and
 * moves the indicator, and Layout repeats that selection on every pass. An abstract NSControl base
 * below keeps Enabled in a managed field and hands restyling to subclasses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using Presentation.Mac.Annotations;
using Presentation.Mac.Helpers;

namespace Presentation.Mac.Controls
{
    [Register("TablePaginator")]
    public class TablePaginator : NSView, INotifyPropertyChanged
    {
        /// <summary>
        /// Height in points of both indicator bars.
        /// </summary>
        private const int _indicatorHeight = 3;
        /// <summary>
        /// Default gap between page slots, restored before unused slots are collapsed.
        /// </summary>
        private const int _spaceConstraint = 15;
        /// <summary>
        /// Default size constant for every size constraint of a page slot, restored before unused
        /// slots are collapsed to zero.
        /// </summary>
        private const int _sizeConstraint = 28;
        /// <summary>
        /// The seven page slots in display order; the list stays null until AwakeFromNib runs.
        /// </summary>
        private List<FenleLioButton> _buttons;
        private int _currentPage;
        /// <summary>
        /// The slot whose title matches the selected page; Next and Prev use its index in _buttons
        /// to find the neighbouring slot.
        /// </summary>
        private FenleLioButton _currentPageButton;
        /// <summary>
        /// Trailing constraint of the current-page bar; only its Constant changes later to slide
        /// the bar under a slot.
        /// </summary>
        private NSLayoutConstraint _currentPageIndicatorLayoutConstraint;
        private bool _enable;
        private bool _isHidden;
        /// <summary>
        /// Set once AwakeFromNib has built the lists and wired handlers, so a repeated call does
        /// not attach the handlers twice.
        /// </summary>
        private bool _isInitialized;
        private int _itemsPerPage;
        private List<FenleLioButton> _itemsPerPageButtons;
        private NSLayoutConstraint _pageCountIndicatorLayoutConstraint;
        /// <summary>
        /// Six gaps between seven slots, where gap k sits before slot k+2 in one-based numbering;
        /// OnPageChanges zeroes gap i-2 when slot i is hidden.
        /// </summary>
        private List<NSLayoutConstraint> _spaceConstraints;
        private int _totalPages;

        /// <summary>
        /// Every assignment relabels the slots, even when the value is unchanged, because there is
        /// no equality check here.
        /// </summary>
        public int TotalPages
        {
            get => _totalPages;
            set
            {
                _totalPages = value;
                OnPageChanges();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Pushes the new state to all page, count and arrow buttons through OnEnableChanged.
        /// </summary>
        public bool Enable
        {
            get => _enable;
            set
            {
                _enable = value;
                OnEnableChanged();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Hiding also hides the current-page bar, but showing does not restore it;
        /// FixConstraintUpdate is what makes the bar visible again.
        /// </summary>
        public bool IsHidden
        {
            get => _isHidden;
            set
            {
                _isHidden = value;
                Hidden = _isHidden;

                if (_isHidden)
                {
                    CurrentPageIndicatorView.Hidden = _isHidden;
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// No range check: the value is stored, the slots are relabeled, and then a delayed pass
        /// selects the matching slot.
        /// </summary>
        public int CurrentPage
        {
            get => _currentPage;
            set
            {
                _currentPage = value;
                OnPageChanges();
                FixConstraintUpdate();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The equality check matters because SetItemsPerPage assigns this property, and
        /// OnItemPerPageChanged calls SetItemsPerPage; the check ends that cycle once the parsed
        /// title equals the stored value.
        /// </summary>
        public int ItemsPerPage
        {
            get => _itemsPerPage;
            set
            {
                if (_itemsPerPage == value)
                    return;
                _itemsPerPage = value;
                OnItemPerPageChanged();
                OnPropertyChanged();
                OnPropertyChanged(nameof(CurrentPage));
            }
        }

        public override bool AutoresizesSubviews { get; set; }

        /// <summary>
        /// Slots titled "..." end up disabled whatever Enable is, because they are set true and
        /// then false; every other button follows Enable.
        /// </summary>
        private void OnEnableChanged()
        {
            foreach (var button in _buttons)
            {
                if (button.Title == "...")
                {
                    button.Enabled = true;
                    button.Enabled = false;
                }
                else
                {
                    button.Enabled = Enable;
                }
            }

            foreach (var button in _itemsPerPageButtons)
                button.Enabled = Enable;

            PrewButton.Enabled = NextButton.Enabled = Enable;
        }

        /// <summary>
        /// The continuation runs on a thread-pool thread after 250 ms, so the UI work is sent back
        /// through InvokeOnMainThread. CurrentPage is read when the continuation runs, not when it
        /// was scheduled. SetCurrentPage then finds val equal to CurrentPage, so it does not loop
        /// back here.
        /// </summary>
        private void FixConstraintUpdate()
        {
            Task.Delay(250).ContinueWith(task =>
            {
                InvokeOnMainThread(() =>
                {
                    var item = _buttons?.FirstOrDefault(t => t.Title == CurrentPage.ToString());
                    if (item != null)
                        SetCurrentPage(item, EventArgs.Empty);
                    if (CurrentPageIndicatorView.Hidden)
                        CurrentPageIndicatorView.Hidden = false;
                });
            });
        }


        /// <summary>
        /// Chooses one of four labelings for the seven slots from TotalPages and CurrentPage.
        /// Before that it shows every slot and resets all sizes and gaps, so an earlier collapse
        /// does not carry over.
        /// </summary>
        private void OnPageChanges()
        {
            if (!_buttons.Any())
            {
                return;
            }

            // No pages hides the whole pager and leaves the slot titles as they were.
            Hidden = TotalPages == 0;

            if (TotalPages == 0)
            {
                return;
            }

            foreach (var constraint in _spaceConstraints)
            {
                constraint.Constant = _spaceConstraint;
            }

            foreach (var fenleLioButton in _buttons)
            {
                foreach (var constraint in fenleLioButton.Constraints)
                {
                    constraint.Constant = _sizeConstraint;
                }

                fenleLioButton.Hidden = false;
            }

            // With seven or fewer pages each page gets its own slot. The leftover slots are hidden
            // and their size and the gap before them are set to zero. Example: TotalPages 3 titles
            // slots 1 to 3, and slots 4 to 7 collapse along with gaps at indices 2 to 5.
            if (TotalPages < 8)
            {
                var i = 1;
                foreach (var fenleLioButton in _buttons)
                {
                    if (i <= TotalPages)
                    {
                        fenleLioButton.Title = i.ToString();
                        fenleLioButton.Enabled = true;
                    }
                    else
                    {
                        fenleLioButton.Hidden = true;
                        foreach (var constraint in fenleLioButton.Constraints)
                        {
                            constraint.Constant = 0;
                        }

                        _spaceConstraints[i - 2].Constant = 0;
                    }

                    ++i;
                }
            }
            else if (CurrentPage < 5)
            {
                for (var i = 1; i <= 5; ++i)
                {
                    _buttons[i - 1].Title = i.ToString();
                    _buttons[i - 1].Enabled = true;
                }

                _buttons[5].Title = "...";
                _buttons[5].Enabled = false;
                _buttons[6].Title = TotalPages.ToString();
                _buttons[6].Enabled = true;
            }
            else if (TotalPages - CurrentPage < 4)
            {
                for (var i = TotalPages - 4; i <= TotalPages; ++i)
                {
                    _buttons[6 - TotalPages + i].Title = i.ToString();
                    _buttons[6 - TotalPages + i].Enabled = true;
                }

                _buttons[0].Title = "1";
                _buttons[0].Enabled = true;
                _buttons[1].Title = "...";
                _buttons[1].Enabled = false;
            }
            else
            {
                for (var i = CurrentPage - 1; i <= CurrentPage + 1; ++i)
                {
                    _buttons[3 - CurrentPage + i].Title = i.ToString();
                    _buttons[3 - CurrentPage + i].Enabled = true;
                }

                _buttons[0].Title = "1";
                _buttons[0].Enabled = true;
                _buttons[1].Title = "...";
                _buttons[1].Enabled = false;
                _buttons[5].Title = "...";
                _buttons[5].Enabled = false;
                _buttons[6].Title = TotalPages.ToString();
                _buttons[6].Enabled = true;
            }

            // Parks the current-page bar here; SetCurrentPage later recomputes its position under
            // the selected slot.
            _currentPageIndicatorLayoutConstraint.Constant = _buttons[0].Frame.X;
            AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
            AutoresizesSubviews = true;
        }

        /// <summary>
        /// Maps 10 to slot 0, 50 to slot 1 and any other value to slot 2. It then reuses the click
        /// handler to move the count bar, and returns early before AwakeFromNib has filled the
        /// list.
        /// </summary>
        private void OnItemPerPageChanged()
        {
            if (_itemsPerPageButtons == null)
                return;

            var value = _itemsPerPage == 10 ? 0 : _itemsPerPage == 50 ? 1 : 2;

            SetItemsPerPage(_itemsPerPageButtons[value], EventArgs.Empty);
        }

        /// <summary>
        /// All seven page outlets must be bound before setup proceeds; if any is missing it returns
        /// without setting _isInitialized, so a later call can still finish the setup.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            if (PageButton1 == null || PageButton2 == null || PageButton3 == null || PageButton4 == null ||
                PageButton5 == null || PageButton6 == null || PageButton7 == null)
                return;

            if (_isInitialized)
            {
                return;
            }

            _isInitialized = true;

            // Order matters: OnPageChanges, Next and Prev all address slots by index in this list.
            _buttons = new List<FenleLioButton>
            {
                PageButton1,
                PageButton2,
                PageButton3,
                PageButton4,
                PageButton5,
                PageButton6,
                PageButton7
            };

            _itemsPerPageButtons = new List<FenleLioButton>
            {
                ItemPerPage10,
                ItemPerPage50,
                ItemPerPage100
            };

            _spaceConstraints = new List<NSLayoutConstraint>
            {
                SpaceConstraint1,
                SpaceConstraint2,
                SpaceConstraint3,
                SpaceConstraint4,
                SpaceConstraint5,
                SpaceConstraint6
            };

            foreach (var button in _buttons)
            {
                button.Activated += SetCurrentPage;
                button.SetTransparentButtonStyle();

                button.Font = DesignHelper.Font.IBMPlexSans(FontType.Medium, 14);
            }

            foreach (var button in _itemsPerPageButtons)
            {
                button.Activated += SetItemsPerPage;
                button.SetTransparentButtonStyle();

                button.Font = DesignHelper.Font.IBMPlexSans(FontType.Medium, 14);
            }

            NextButton.SetTransparentButtonStyle();
            PrewButton.SetTransparentButtonStyle();

            NextButton.Font = PrewButton.Font = DesignHelper.Font.IBMPlexSans(FontType.Medium, 14);
            NextButton.Activated += SetNextPage;
            PrewButton.Activated += SetPrewPage;
            RowsLabel.Font = DesignHelper.Font.IBMPlexSans(FontType.Medium, 14);
            RowsLabel.TextColor = DesignHelper.Colors.DarkText;


            SetIndicatorView(CurrentPageIndicatorView, PageCountIndicatorView);

            // Trailing offset = slot X − superview width + slot width, which puts the bar's right
            // edge at the slot's right edge, and the top offset is the slot's Y plus its height.
            // Example: superview 400 wide and slot at X 100, 28 wide gives −272, so the bar ends
            // at 128.
            _currentPageIndicatorLayoutConstraint = SetupIndicator(CurrentPageIndicatorView,
                (int) PageButton1.Frame.Width, _indicatorHeight, PageButton1.Frame.Height + PageButton1.Frame.Y,
                PageButton1.Frame.X - CurrentPageIndicatorView.Superview.Frame.Width + PageButton1.Frame.Width);

            _pageCountIndicatorLayoutConstraint = SetupIndicator(PageCountIndicatorView,
                (int) ItemPerPage10.Frame.Width, _indicatorHeight, ItemPerPage10.Frame.Height + ItemPerPage10.Frame.Y,
                ItemPerPage10.Frame.X - PageCountIndicatorView.Superview.Frame.Width + ItemPerPage10.Frame.Width);

            // Applies the default labeling; the constructor set TotalPages 1 and CurrentPage 1
            // without running any handlers.
            OnPageChanges();
        }

        /// <summary>
        /// Moves one slot to the right, capped by the last slot and by TotalPages−1. With no slot
        /// selected, IndexOf returns −1, so Next picks slot 0. A slot titled "..." is ignored by
        /// SetCurrentPage.
        /// </summary>
        private void SetNextPage(object sender, EventArgs e)
        {
            var currentPageIndex = _buttons.IndexOf(_currentPageButton);
            if (currentPageIndex < Math.Min(_buttons.Count - 1, TotalPages - 1))
            {
                SetCurrentPage(_buttons[currentPageIndex + 1], EventArgs.Empty);
            }
        }

        /// <summary>
        /// Moves one slot to the left and stops at slot 0.
        /// </summary>
        private void SetPrewPage(object sender, EventArgs e)
        {
            var currentPageIndex = _buttons.IndexOf(_currentPageButton);
            if (currentPageIndex > 0)
                SetCurrentPage(_buttons[currentPageIndex - 1], EventArgs.Empty);
        }

        /// <summary>
        /// Titles that do not parse as numbers, such as "...", are ignored. A changed page relabels
        /// the slots, so the button is looked up again by title afterwards. Example: TotalPages 20
        /// on page 1, clicking "5" at index 4 switches to 1 ... 4 5 6 ... 20, and the bar moves to
        /// index 3 where "5" now sits.
        /// </summary>
        private void SetCurrentPage(object sender, EventArgs e)
        {
            var newPage = sender as FenleLioButton;
            var currentPageTitle = newPage.Title;

            if (!Int32.TryParse(currentPageTitle, out var val))
            {
                return;
            }

            ChangePrevNextButtonStatus(val);

            if (val != CurrentPage)
            {
                CurrentPage = val;
            }

            _currentPageButton = _buttons.FirstOrDefault(t => t.Title == currentPageTitle);

            if (_currentPageButton == null)
            {
                return;
            }

            _currentPageIndicatorLayoutConstraint.Constant = _currentPageButton.Frame.X -
                                                             CurrentPageIndicatorView.Superview.Frame.Width +
                                                             _currentPageButton.Frame.Width;
        }

        /// <summary>
        /// Next is disabled on the last page and Prev on page 1, judged from the page number alone.
        /// </summary>
        private void ChangePrevNextButtonStatus(int currentPage)
        {
            NextButton.Enabled = currentPage != TotalPages;
            PrewButton.Enabled = currentPage != 1;
        }

        /// <summary>
        /// Moves the count bar under the clicked button with the same trailing formula as the page
        /// bar. A blank title leaves ItemsPerPage unchanged, and any other title must parse as an
        /// integer or int.Parse throws.
        /// </summary>
        private void SetItemsPerPage(object sender, EventArgs e)
        {
            var itemsPerPageButton = sender as FenleLioButton;

            _pageCountIndicatorLayoutConstraint.Constant = itemsPerPageButton.Frame.X -
                                                           PageCountIndicatorView.Superview.Frame.Width +
                                                           itemsPerPageButton.Frame.Width;

            if (!string.IsNullOrWhiteSpace(itemsPerPageButton.Title))
                ItemsPerPage = int.Parse(itemsPerPageButton.Title);
        }

        /// <summary>
        /// Makes each view layer-backed so its layer can take the primary color as a solid fill.
        /// </summary>
        private void SetIndicatorView(params NSView[] views)
        {
            foreach (var view in views)
            {
                view.WantsLayer = true;
                view.Layer.BackgroundColor = DesignHelper.Colors.Primary.CGColor;
            }
        }

        /// <summary>
        /// Pins the view with a fixed width and height, a top offset and a trailing offset against
        /// its superview. Only the trailing constraint is returned because later moves change
        /// horizontal position alone. Turning off autoresizing-mask translation keeps those
        /// constraints from conflicting with the ones added here.
        /// </summary>
        public NSLayoutConstraint SetupIndicator(NSView view, int width, int height, nfloat top, nfloat right)
        {
            view.TranslatesAutoresizingMaskIntoConstraints = false;

            var trailingConstraint = NSLayoutConstraint.Create(view, NSLayoutAttribute.Trailing,
                NSLayoutRelation.Equal, view.Superview, NSLayoutAttribute.Trailing, 1, right);

            view.Superview.AddConstraints(new[]
            {
                //height
                NSLayoutConstraint.Create(view, NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal, null, NSLayoutAttribute.Height, 1, height),
                NSLayoutConstraint.Create(view, NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal, null, NSLayoutAttribute.Width, 1, width),
                trailingConstraint,
                //top
                NSLayoutConstraint.Create(view, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, view.Superview, NSLayoutAttribute.Top, 1, top)
            });

            view.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;

            return trailingConstraint;
        }

        /// <summary>
        /// Runs on every layout pass: it reselects the slot for CurrentPage so the page bar follows
        /// any frame changes, then repositions the count bar.
        /// </summary>
        public override void Layout()
        {
            base.Layout();

            if (_buttons != null && CurrentPage > 0)
            {
                var item = _buttons.FirstOrDefault(t => t.Title == CurrentPage.ToString());
                if (item != null)
                    SetCurrentPage(item, EventArgs.Empty);
            }

            OnItemPerPageChanged();
        }

        /// <summary>
        /// CallerMemberName fills in the name of the calling property when no name is passed.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This path sets only the defaults; it loads no nib, so the outlets stay unbound until
        /// something else binds them.
        /// </summary>
        public TablePaginator(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        /// <summary>
        /// Sets the defaults first, then loads the "TablePaginator" nib with this instance as owner
        /// so the outlets bind. The nib's root view is stretched to fill the bounds and added as a
        /// subview.
        /// </summary>
        [Export("initWithCoder:")]
        public TablePaginator(NSCoder coder) : base(coder)
        {
            Initialize();
            NSBundle.MainBundle.LoadNibNamed("TablePaginator", this, out var topLevelObjs);
            View.Frame = Bounds;
            View.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
            AddSubview(View);
        }

        /// <summary>
        /// Writes the backing fields directly so none of the setters run, because their handlers
        /// would touch the slot lists before they exist.
        /// </summary>
        private void Initialize()
        {
            _currentPage = 1;
            _itemsPerPage = 10;
            _totalPages = 1;
        }


        /// <summary>
        /// Outlets below are bound when the nib loads; AwakeFromNib needs all seven PageButton
        /// outlets, and the indicator and constraint outlets are used without null checks.
        /// </summary>
        [Outlet]
        private NSView CurrentPageIndicatorView { get; set; }

        [Outlet]
        private FenleLioButton ItemPerPage10 { get; set; }

        [Outlet]
        private FenleLioButton ItemPerPage100 { get; set; }

        [Outlet]
        private FenleLioButton ItemPerPage50 { get; set; }

        [Outlet]
        private FenleLioButton NextButton { get; set; }

        [Outlet]
        private FenleLioButton PageButton1 { get; set; }

        [Outlet]
        private FenleLioButton PageButton2 { get; set; }

        [Outlet]
        private FenleLioButton PageButton3 { get; set; }

        [Outlet]
        private FenleLioButton PageButton4 { get; set; }

        [Outlet]
        private FenleLioButton PageButton5 { get; set; }

        [Outlet]
        private FenleLioButton PageButton6 { get; set; }

        [Outlet]
        private FenleLioButton PageButton7 { get; set; }

        [Outlet]
        private NSView PageCountIndicatorView { get; set; }

        [Outlet]
        private FenleLioButton PrewButton { get; set; }

        [Outlet]
        private NSTextField RowsLabel { get; set; }

        [Outlet]
        private NSView View { get; set; }

        [Outlet]
        private NSLayoutConstraint SpaceConstraint1 { get; set; }

        [Outlet]
        private NSLayoutConstraint SpaceConstraint2 { get; set; }

        [Outlet]
        private NSLayoutConstraint SpaceConstraint3 { get; set; }

        [Outlet]
        private NSLayoutConstraint SpaceConstraint4 { get; set; }

        [Outlet]
        private NSLayoutConstraint SpaceConstraint5 { get; set; }

        [Outlet]
        private NSLayoutConstraint SpaceConstraint6 { get; set; }

        /// <summary>
        /// Disposes each bound outlet and clears it; the null checks make a second call do nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (CurrentPageIndicatorView != null)
            {
                CurrentPageIndicatorView.Dispose();
                CurrentPageIndicatorView = null;
            }

            if (ItemPerPage10 != null)
            {
                ItemPerPage10.Dispose();
                ItemPerPage10 = null;
            }

            if (ItemPerPage100 != null)
            {
                ItemPerPage100.Dispose();
                ItemPerPage100 = null;
            }

            if (ItemPerPage50 != null)
            {
                ItemPerPage50.Dispose();
                ItemPerPage50 = null;
            }

            if (PageButton1 != null)
            {
                PageButton1.Dispose();
                PageButton1 = null;
            }

            if (PageButton2 != null)
            {
                PageButton2.Dispose();
                PageButton2 = null;
            }

            if (PageButton3 != null)
            {
                PageButton3.Dispose();
                PageButton3 = null;
            }

            if (PageButton4 != null)
            {
                PageButton4.Dispose();
                PageButton4 = null;
            }

            if (PageButton5 != null)
            {
                PageButton5.Dispose();
                PageButton5 = null;
            }

            if (PageButton6 != null)
            {
                PageButton6.Dispose();
                PageButton6 = null;
            }

            if (PageButton7 != null)
            {
                PageButton7.Dispose();
                PageButton7 = null;
            }

            if (PageCountIndicatorView != null)
            {
                PageCountIndicatorView.Dispose();
                PageCountIndicatorView = null;
            }

            if (View != null)
            {
                View.Dispose();
                View = null;
            }

            if (NextButton != null)
            {
                NextButton.Dispose();
                NextButton = null;
            }

            if (PrewButton != null)
            {
                PrewButton.Dispose();
                PrewButton = null;
            }

            if (RowsLabel != null)
            {
                RowsLabel.Dispose();
                RowsLabel = null;
            }

            if (SpaceConstraint1 != null)
            {
                SpaceConstraint1.Dispose();
                SpaceConstraint1 = null;
            }

            if (SpaceConstraint2 != null)
            {
                SpaceConstraint2.Dispose();
                SpaceConstraint2 = null;
            }

            if (SpaceConstraint3 != null)
            {
                SpaceConstraint3.Dispose();
                SpaceConstraint3 = null;
            }

            if (SpaceConstraint4 != null)
            {
                SpaceConstraint4.Dispose();
                SpaceConstraint4 = null;
            }

            if (SpaceConstraint5 != null)
            {
                SpaceConstraint5.Dispose();
                SpaceConstraint5 = null;
            }

            if (SpaceConstraint6 != null)
            {
                SpaceConstraint6.Dispose();
                SpaceConstraint6 = null;
            }
        }
    }

    /// <summary>
    /// Keeps Enabled in a managed field and calls the abstract SetEnabled on every assignment so a
    /// subclass can restyle itself, then raises PropertyChanged.
    /// </summary>
    public abstract class FenleLioBaseControl : NSControl, INotifyPropertyChanged
    {
        private bool _enabled;

        protected abstract void SetEnabled();

        /// <summary>
        /// The handle path runs only Initialize, while the coder path runs InitializeView first and
        /// then Initialize.
        /// </summary>
        public FenleLioBaseControl(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public FenleLioBaseControl(NSCoder coder) : base(coder)
        {
            InitializeView();
            Initialize();
        }

        protected virtual void InitializeView()
        {
        }

        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// The override never calls base, so the getter returns only the stored field; SetEnabled
        /// and the notification run even when the value is unchanged.
        /// </summary>
        public override bool Enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                SetEnabled();
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
