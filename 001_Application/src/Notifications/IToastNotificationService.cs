/*
 * Declares four methods that each show a message string as a toast: error, information, success or
 * warning.
 */
namespace Application.Notifications
{
    public interface IToastNotificationService
    {
        void ShowError(string message);
        
        void ShowInformation(string message);
        
        void ShowSuccess(string message);
        
        void ShowWarning(string message);
    }
}
