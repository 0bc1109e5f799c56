/*
 * Derives this Mac's trusted device id and compares other ids against it. GetId hashes the
 * platform serial number, the system drive serial number and the two custom components, each with
 * SHA-256. It joins the Base64Url results with no separator, then hashes that string again and
 * Base64Url-encodes it. Changing any input therefore yields a different id.
 */
using DeviceId;
using DeviceId.Encoders;
using DeviceId.Formatters;
using System.Security.Cryptography;
using System.Text;
using Application;
using Application.Shortcut;

namespace Presentation.Mac.Services.ShortcutServices
{
    public class TrustedDeviceService : ITrustedDeviceService
    {
        private readonly IApplicationIdService _appIdService;

        public TrustedDeviceService(IApplicationIdService appIdService)
        {
            _appIdService = appIdService;
        }

        string ITrustedDeviceService.GetId()
        {
            var parsedDeviceIdChain = new DeviceIdBuilder()
                .OnMac(builder =>
                    builder
                        .AddPlatformSerialNumber()
                        .AddSystemDriveSerialNumber()
                )
                .AddComponent(nameof(CustomIdComponent), new CustomIdComponent())
                .AddComponent(nameof(InstallationIdComponent), new InstallationIdComponent(_appIdService))
                .UseFormatter(new StringDeviceIdFormatter(
                    new HashDeviceIdComponentEncoder(SHA256.Create, new Base64UrlByteArrayEncoder()), ""))
                .ToString();

            var bytes = Encoding.UTF8.GetBytes(parsedDeviceIdChain);
            using (var sha256 = SHA256.Create())
            {
                return new Base64UrlByteArrayEncoder().Encode(sha256.ComputeHash(bytes));
            }
        }

        /// <summary>
        /// Returns exactly what GetId returns; there is no separate compatibility rule.
        /// </summary>
        public string GetIdCompatible() => ((ITrustedDeviceService) this).GetId();

        /// <summary>
        /// Matches only against the freshly computed current id, using the comparison in
        /// AreIdsEqual.
        /// </summary>
        bool ITrustedDeviceService.IsCurrentIdOrCompatible(string associatedDeviceId)
        {
            var currentDeviceId = ((ITrustedDeviceService) this).GetId();

            return AreIdsEqual(associatedDeviceId, currentDeviceId);
        }

        /// <summary>
        /// Ordinal and case-insensitive, so "AbC" equals "abc". Two null ids also compare as equal.
        /// </summary>
        public bool AreIdsEqual(string firstId, string secondId)
        {
            return string.Equals(firstId, secondId, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
