/*
 * Holds the signed-in user's session state as one process-wide singleton: credentials, MFA type,
 * masked contact details, user info, role and trusted-device options. Bindable properties report
 * changes through RaisePropertyChanged so listeners can refresh. The masks, MfaType and UserInfo
 * setters always raise, while the boolean and remote-resource setters raise only on a real change.
 * ApplicationRole combines the stored Roles value with two UserInfo flags, so UserInfo must be set
 * before it is read.
 */
using Application.Dto;
using Application.Helpers;
using Common.Enums;
using Domain;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security;

namespace Application.Context
{
    public class ApplicationContext : INotifyPropertyChanged
    {
        private IRemoteResource _connectingRemoteResource;
        private string _emailMask;
        private bool _isPhoneSetup;
        private bool _isRememberMeEnabled;
        private MfaType _mfaType;
        private SecureString _password;
        private string _phonaMask;
        private string _userName;
        private UserInfoDto _userInfo;

        /// <summary>
        /// The static constructor runs once, before the type's statics are first used, so Instance
        /// is created exactly once.
        /// </summary>
        static ApplicationContext()
        {
            Instance = new ApplicationContext();
        }

        public static ApplicationContext Instance { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        public string EmailMask
        {
            get => _emailMask;
            set
            {
                _emailMask = value;
                RaisePropertyChanged(nameof(EmailMask));
            }
        }

        public MfaType MfaType
        {
            get => _mfaType;
            set
            {
                _mfaType = value;
                RaisePropertyChanged(nameof(MfaType));
            }
        }

        public Guid UserId { get; set; }
        public string UserName
        {
            // Never returns null: an unset or flushed name reads as an empty string.
            get => _userName ?? string.Empty;
            set => _userName = value;
        }

        public string Password
        {
            // The password is kept as a SecureString and converted back to a plain string on every
            // read, giving empty when unset; assigning null clears it.
            get => _password?.ToInsecureString() ?? string.Empty;
            set => _password = value?.ToSecureString();
        }

        public string PhoneMask
        {
            get => _phonaMask;
            set
            {
                _phonaMask = value;
                RaisePropertyChanged(nameof(PhoneMask));
            }
        }

        public Roles UserRole { get; set; }
        public UserInfoDto UserInfo
        {
            get => _userInfo;
            set
            {
                _userInfo = value;
                RaisePropertyChanged(nameof(UserInfo));
                // The two derived properties are computed from UserInfo and have no setters, so
                // their change notifications must be raised here.
                RaisePropertyChanged(nameof(IsAzureUser));
                RaisePropertyChanged(nameof(IsOnPremiseUser));
            }
        }
        
        /// <summary>
        /// A null UserInfo yields false for both this and IsOnPremiseUser rather than throwing.
        /// </summary>
        public bool IsAzureUser => UserInfo == null ? false : RolesHelper.IsAzureUser(UserInfo.DomainOrigin);
        public bool IsOnPremiseUser => UserInfo == null ? false : RolesHelper.IsOnPremiseUser(UserInfo.DomainOrigin);

        public bool IsPhoneSetup
        {
            get => _isPhoneSetup;
            set
            {
                // Comparing first means assigning the same value again raises no event.
                if (_isPhoneSetup != value)
                {
                    _isPhoneSetup = value;
                    RaisePropertyChanged(nameof(IsPhoneSetup));
                }
            }
        }

        public bool IsRememberMeEnabled
        {
            get => _isRememberMeEnabled;
            set
            {
                if (_isRememberMeEnabled != value)
                {
                    _isRememberMeEnabled = value;
                    RaisePropertyChanged(nameof(IsRememberMeEnabled));
                }
            }
        }

        /// <summary>
        /// The internal setter limits writes to code in this assembly, while reads are public.
        /// </summary>
        public string TrustedDeviceId { get; internal set; }
        
        public IRemoteResource ConnectingRemoteResource {
            get => _connectingRemoteResource;
            set
            {
                if (_connectingRemoteResource != value)
                {
                    _connectingRemoteResource = value;
                    RaisePropertyChanged(nameof(ConnectingRemoteResource));
                }
            }
        }
        
        public bool CanHaveTrustedDevice { get; internal set; }

        public int TrustedDeviceExpirationDays { get; set; }

        public bool IsAzureAdStaySignedInEnabled { get; set; }

        public bool IsResetMfaAvailable { get; set; }

        /// <summary>
        /// UserInfo is dereferenced without a null check, so it must be non-null when this is read,
        /// for example not right after Flush.
        /// </summary>
        public ApplicationRoles ApplicationRole => GetApplicationRole(UserRole, UserInfo.SpApplicationWasApproved,UserInfo.CanHaveCustomerElements);

        private ApplicationRoles GetApplicationRole(Roles userRole, bool spApplicationWasApproved, bool canHaveCustomerElements)
        {
            // For msptechnician, approved with customer elements gives TechAdmin, approved without
            // gives SpTechUser, and not approved gives CorpTechUser whatever the second flag is.
            // Any Roles value not listed throws.
            return userRole switch
            {
                Roles.mspadmin => spApplicationWasApproved ? ApplicationRoles.SpAdmin : ApplicationRoles.CorpAdmin,
                Roles.SpTechAdmin => spApplicationWasApproved ? ApplicationRoles.SpTechAdmin : ApplicationRoles.CorpTechAdmin,
                Roles.msptechnician => spApplicationWasApproved ? canHaveCustomerElements ? ApplicationRoles.TechAdmin: ApplicationRoles.SpTechUser
                                                           : ApplicationRoles.CorpTechUser,
                Roles.spadminnotactivated => ApplicationRoles.SpAdminNotActivated,
                Roles.CustomerAdmin => ApplicationRoles.CustomerAdmin,
                Roles.CustomerUser => ApplicationRoles.CustomerUser,
                Roles.PersonalUser => ApplicationRoles.PersonalUser,
                Roles.FreePersonalUser => ApplicationRoles.FreePersonalUser,
                _ => throw new Exception("Can't convert to application role"),
            };
        }

        /// <summary>
        /// Starts as true until something assigns it.
        /// </summary>
        public bool UserHasMspMachines { get; set; } = true;

        public void Flush()
        {
            // Name and password are cleared through their fields, so they raise no event. UserInfo
            // goes through its setter, which fires its three notifications. Masks, MfaType, role
            // and trusted-device settings are left as they were.
            _userName = null;
            _password = null;
            UserId = Guid.Empty;
            UserInfo = null;
        }

        /// <summary>
        /// CallerMemberName would fill in the caller's name, but every call in this class passes
        /// nameof explicitly.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName]string propertyName = null)
        {
            // With no subscribers the null-conditional call does nothing.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
