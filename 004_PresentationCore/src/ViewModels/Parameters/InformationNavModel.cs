/*
 * Parameters for an information screen: a title with or without a description, whether back is
 * allowed, and optional async hooks to run before the UI shows and when going back.
 */
using System;
using System.Threading.Tasks;

namespace Presentation.Core.ViewModels.Parameters
{
    public class InformationNavModel
    {
        public string Title { get; }
        public string Description { get; }
        public bool CanGoBack { get; }
        public bool HideDescription { get; }
        public bool IsWarningDescription { get; set; }
        public string ButtonName { get; set; }
        public Func<Task> DoBeforeShowUi { get; set; }
        public Func<Task> DoWhenGoBack { get; set; }

        public InformationNavModel(string title, string description, bool canGoBack = false)
        {
            Title = title;
            Description = description;
            CanGoBack = canGoBack;
        }

        /// <summary>
        /// Leaves Description null and sets HideDescription, so only the title is meant to be
        /// shown.
        /// </summary>
        public InformationNavModel(string title, bool canGoBack = false)
        {
            Title = title;
            CanGoBack = canGoBack;
            HideDescription = true;
        }
    }
}
