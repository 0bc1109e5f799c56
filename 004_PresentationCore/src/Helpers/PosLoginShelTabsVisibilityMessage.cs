/*
 * Messenger message telling subscribers whether a tab is hidden. The constructor's isHidden sets
 * IsTabHidden, which stays settable afterwards.
 */
using MvvmCross.Plugin.Messenger;

namespace Presentation.Core.Helpers
{
    public class PosLoginShelTabsVisibilityMessage : MvxMessage
    {

        public bool IsTabHidden { get; set; }

        public PosLoginShelTabsVisibilityMessage(object sender, bool isHidden) : base(sender)
        {
            IsTabHidden = isHidden;
        }
    }
}
