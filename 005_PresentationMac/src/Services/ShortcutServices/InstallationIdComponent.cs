/*
 * Supplies two extra inputs for the device id built in TrustedDeviceService: one returns the same
 * fixed string on every call, the other returns the application id, so a changed application id
 * changes the device id.
 */
using DeviceId;
using DeviceId.Encoders;
using DeviceId.Formatters;
using System.Security.Cryptography;
using Application;
using Application.Shortcut;

namespace Presentation.Mac.Services.ShortcutServices
{
    class CustomIdComponent : IDeviceIdComponent
    {
        public string GetValue() => "83134888-c5b7-4e50-b456-c35882f8ef1b";
    }
    class InstallationIdComponent : IDeviceIdComponent
    {
        private readonly IApplicationIdService _appIdService;

        public InstallationIdComponent(IApplicationIdService appIdService)
        {
            _appIdService = appIdService;
        }

        public string GetValue() => _appIdService.GetApplicationId();
    }
}
