/*
 * Creates, reads and deletes encrypted .tgrdp shortcut files on the Desktop. CreateShortcutAsync
 * first settles the server-side trusted device id against this machine's id. For non-Azure users
 * it then stores the current user name and password through the shortcut credentials service. Only
 * after both succeed does it serialize a ShortcutData record to JSON, encrypt it and write it as
 * UTF-16 text. ReadShortcutAsync reverses those steps with the same fixed key and encoding, so
 * both sides must change together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Application;
using Application.Context;
using Application.Helpers;
using Application.Services;
using Application.Services.LoginApi;
using Application.Shortcut;
using Domain;
using Domain.Shortcut;
using Presentation.Core.Services;
using Application.Services.AzureAd;
using CancellationToken = System.Threading.CancellationToken;

namespace Presentation.Mac.Services.ShortcutServices
{
    public class ShortcutFileManagementService : IShortcutService
    {
        private readonly NLog.Logger _logger = LogHelper.GetLogger();

        private readonly ITrustedDeviceApiService _trustedDeviceApiService;
        private readonly ITrustedDeviceService _trustedDeviceService;
        private readonly IEncryption _encryptionService;
        private readonly IShortcutCredentialsService _shortcutCredentialsService;
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Shared by CreateShortcutData and ReadShortcutAsync; changing it leaves every existing
        /// shortcut file undecryptable.
        /// </summary>
        private const string ENCRYPTION_KEY = "TgRdpShortcutKey";

        public ShortcutFileManagementService(ITrustedDeviceApiService trustedDeviceApiService,
            ITrustedDeviceService trustedDeviceService, IEncryption encryptionService,
            IShortcutCredentialsService shortcutCredentialsService, IDialogService dialogService
        )
        {
            _trustedDeviceApiService = trustedDeviceApiService;
            _trustedDeviceService = trustedDeviceService;
            _encryptionService = encryptionService;
            _shortcutCredentialsService = shortcutCredentialsService;
            _dialogService = dialogService;
        }

        /// <summary>
        /// The trust check comes first so that the DeviceId written into the file matches the id
        /// registered on the server. The file itself holds no password, so credentials must be
        /// saved before it is written. A cancelled trust check or a failed credential save ends the
        /// method before any file exists.
        /// </summary>
        public async Task CreateShortcutAsync(IRemoteResource resource)
        {
            var trustedDeviceDto = await _trustedDeviceApiService.GetTrustedDeviceIdAsync();
            var currentDeviceId = _trustedDeviceService.GetId();
            if (!await CheckIfTrustedDevice(trustedDeviceDto.DeviceId, currentDeviceId))
                return;

            // Azure users skip the credential save; only other accounts get a stored user name and
            // password for ShortcutHandler to load when the shortcut is opened.
            if (!ApplicationContext.Instance.IsAzureUser)
            {
                if (!TrySaveCredentials(
                    ApplicationContext.Instance.UserName,
                    ApplicationContext.Instance.Password))
                {
                    _dialogService.ShowToast("Shortcut was not created", ToastTypeEnum.Error);
                    LogHelper.LogWarn(_logger, nameof(CreateShortcutAsync),
                        "Shortcut was not created");
                    return;
                }
            }

            var shortcutPath = await CreateAndWriteShortcut(resource, currentDeviceId);

            _dialogService.ShowToast("Shortcut successfully created", ToastTypeEnum.Success);
            LogHelper.LogInfo(_logger, nameof(CreateShortcutAsync), "Shortcut created",
                new Dictionary<string, object> { { "shortcutPath", shortcutPath } });
        }
        
        /// <summary>
        /// Logs before deleting, so the message is written even if File.Delete throws;
        /// ShortcutHandler calls this for shortcuts that fail decryption or hit an unexpected
        /// error.
        /// </summary>
        public void DeleteShortcut(string filePath)
        {
            LogHelper.LogInfo(
                _logger,
                nameof(DeleteShortcut),
                "Shortcut file '" + filePath + "' is deleted.");
            File.Delete(filePath);
        }
        
        /// <summary>
        /// A missing file raises FileNotFoundException, which ShortcutHandler reports as
        /// FileNotFound. The text is read as UTF-16 to match CreateAndWriteShortcut, then decrypted
        /// and deserialized, so a file whose JSON is the literal null yields a null result.
        /// </summary>
        public async Task<ShortcutData> ReadShortcutAsync(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    throw new FileNotFoundException("File " + path + " does not exist");
                }

                await using var fileStream = File.Open(path, FileMode.Open);
                using var streamReader = new StreamReader(fileStream, Encoding.Unicode);

                var fileText = await streamReader.ReadToEndAsync();
                var dataText = _encryptionService.DecryptString(fileText, ENCRYPTION_KEY);
                return JsonConvert.DeserializeObject<ShortcutData>(dataText);
            }
            catch (ArgumentNullException ex)
            {
                // An ArgumentNullException from decryption or deserialization is rethrown as
                // CryptographicException, so ShortcutHandler treats it like any other unreadable
                // shortcut and deletes the file.
                throw new CryptographicException(ex.Message, ex);
            }
        }

        [Obsolete]
        public Task<bool> StartRdpFromShortcut(ShortcutData data, Credentials credentials)
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Stamps the credentials with the current UTC time and returns the credentials service's
        /// own result; CreateShortcutAsync aborts when this is false.
        /// </summary>
        public bool TrySaveCredentials(string username, string password)
        {
            LogHelper.LogInfo(_logger, nameof(TrySaveCredentials), "Saving credentials");
            var credentials = new Credentials
            {
                Username = username,
                Password = password,
                CreatedAt = DateTime.UtcNow
            };

            if (_shortcutCredentialsService.TrySaveCredentials(credentials))
            {
                LogHelper.LogInfo(_logger, nameof(TrySaveCredentials),
                    "Credentials saved");
                return true;
            }

            LogHelper.LogInfo(_logger, nameof(TrySaveCredentials),
                "Could not save credentials");
            return false;
        }

        /// <summary>
        /// Returns the full path written: the resource name plus ".tgrdp" in the user's Desktop
        /// folder. For example, a resource named Finance gives Finance.tgrdp there.
        /// </summary>
        private async Task<string> CreateAndWriteShortcut(IRemoteResource resource, string currentDeviceId)
        {
            LogHelper.LogInfo(_logger, nameof(CreateAndWriteShortcut),
                    "Create and write shortcut data");
            var data = CreateShortcutData(resource, currentDeviceId);
            LogHelper.LogInfo(_logger, nameof(CreateShortcutData),
                    "Encrypted");
            var shortcutPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), resource.Name +
                              ".tgrdp");
            // A shortcut with the same name is removed first, so creating one for the same
            // resource again replaces the old file.
            if (File.Exists(shortcutPath))
            {
                File.Delete(shortcutPath);
            }
            
            await using var fs = File.Create(shortcutPath);
            // The UTF-16 encoding must match ReadShortcutAsync. The writer and stream are disposed
            // when the method ends, which flushes the text to disk.
            await using var writer = new StreamWriter(fs, Encoding.Unicode);
            await writer.WriteAsync(data);
            return shortcutPath;
        }

        /// <summary>
        /// The payload holds the signed-in user name, the resource id and this machine's device id.
        /// AppName is filled only for application resources and is otherwise empty.
        /// </summary>
        private string CreateShortcutData(IRemoteResource resource, string currentDeviceId)
        {
            var dataStr = JsonConvert.SerializeObject(new ShortcutData
            {
                Username = ApplicationContext.Instance.UserName,
                RemoteMachineId = resource.Id,
                DeviceId = currentDeviceId,
                AppName = resource.IsApplication ? resource.Name : string.Empty
            });
            return _encryptionService.EncryptString(dataStr, ENCRYPTION_KEY);
        }

        /// <summary>
        /// Decides whether creation may continue, in three cases. A non-empty server id that does
        /// not match this machine prompts before overwriting it: Cancel returns false, and Proceed
        /// registers the current id. A matching id returns true with no server call. An empty id
        /// registers the current id. A failed registration shows an error toast and returns false.
        /// </summary>
        private async Task<bool> CheckIfTrustedDevice(string associatedDeviceId, string currentDeviceId)
        {
            if (!string.IsNullOrEmpty(associatedDeviceId) &&
                !_trustedDeviceService.IsCurrentIdOrCompatible(associatedDeviceId))
            {
                if (!await _dialogService.ShowDiscard(
                        "Trusted Device conflict",
                        "You are going to overwrite your associated Trusted Device. All previously created shortcuts will no longer be valid. Do you want to proceed?",
                        "Proceed",
                        "Cancel"))
                    return false;

                if (await _trustedDeviceApiService.SetTrustedDeviceIdAsync(currentDeviceId))
                    return true;

                _dialogService.ShowToast("Unable to update Trusted Device", ToastTypeEnum.Error);
                LogHelper.LogWarn(_logger, nameof(CreateShortcutAsync),
                    "Unable to update Trusted Device Id");
                return false;
            }

            // Only the matching or empty cases reach here. A matching id short-circuits to true,
            // while "" triggers SetTrustedDeviceIdAsync with the current id.
            var success = !string.IsNullOrEmpty(associatedDeviceId) ||
                          await _trustedDeviceApiService.SetTrustedDeviceIdAsync(currentDeviceId);

            if (success)
                return true;

            _dialogService.ShowToast("Unable to update Trusted Device", ToastTypeEnum.Error);
            LogHelper.LogWarn(_logger, nameof(CreateShortcutAsync),
                "Unable to update Trusted Device Id");
            return false;
        }
    }
}
