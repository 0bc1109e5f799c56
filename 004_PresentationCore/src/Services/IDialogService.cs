/*
 * Contract for user dialogs. Alerts are awaited with no result, while confirmation and discard
 * prompts return a bool. Toasts return nothing and are typed by ToastTypeEnum, with hideTime
 * defaulting to 2000.
 */
using System.Threading.Tasks;

namespace Presentation.Core.Services
{
    public interface IDialogService
    {
        Task ShowAlert(string title, string message, string buttonTitle = "Ok");
        Task<bool> ShowConfirmation(string title, string message, string confirmButtonTitle = "Yes", string discardButtonTitle = "No");
        Task<bool> ShowDiscard(string title, string message, string confirmButtonTitle = "Yes", string discardButtonTitle = "No");
        void ShowToast(string message, ToastTypeEnum toastType = ToastTypeEnum.Success, int hideTime = 2000);
    }

    public enum ToastTypeEnum
    {
        Success,
        Error,
        Warning
    }
}
