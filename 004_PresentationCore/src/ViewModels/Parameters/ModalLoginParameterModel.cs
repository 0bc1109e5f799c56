/*
 * Carries a message, its toast type and an email to a modal login screen.
 */
using Presentation.Core.Services;

namespace Presentation.Core.ViewModels.Parameters
{
    public class ModalLoginParameterModel
    {
        public string Message { get; set; }
        public string Email { get; set; }
        public ToastTypeEnum MessageType { get; set; }
    }
}
