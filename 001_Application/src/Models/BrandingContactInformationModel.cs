using System.Linq;

namespace Application.Models
{
    /// <summary>
    ///     Model for <see cref="BrandingContactInformation" />
    /// </summary>
    public class BrandingContactInformationModel
    {
        /// <summary>
        /// Each setter recomputes its block's flag from the new value and the current values of its
        /// siblings. The three ShouldShow flags therefore match the fields whatever order the
        /// fields are set in. All flags are false until some setter of their block runs.
        /// </summary>
        private string _contactInfo;
        private string _address;
        private string _city;
        private string _state;
        private string _zipCode;
        private string _country;
        private string _phoneNumber;
        private string _emailAddress;
        private string _website;
        private string _facebookLink;
        private string _linkedinLink;
        private string _twitterLink;
        private string _youtubeLink;

        /// <summary>
        ///     Checks if should be shown by any field from contact info block
        /// </summary>
        public bool ShouldShowContact { get; private set; }

        /// <summary>
        ///     Gets or sets the contact info.
        /// </summary>
        public string ContactInfo
        {
            get => _contactInfo;
            set
            {
                _contactInfo = value;
                // Every setter of a block must pass all fields of that block, with its own new
                // value in place. Leaving one field out lets the flag go stale when that field is
                // the only one filled.
                ShouldShowContact = Check(value, Address, City, State, ZipCode, Country);
            }
        }

        /// <summary>
        ///     Gets or sets the address.
        /// </summary>
        public string Address
        {
            get => _address;
            set
            {
                _address = value;
                ShouldShowContact = Check(ContactInfo, value, City, State, ZipCode, Country);
            }
        }

        /// <summary>
        ///     Gets or sets the city.
        /// </summary>
        public string City
        {
            get => _city;
            set
            {
                _city = value;
                ShouldShowContact = Check(ContactInfo, Address, value, State, ZipCode, Country);
            }
        }

        /// <summary>
        ///     Gets or sets the state.
        /// </summary>
        public string State
        {
            get => _state;
            set
            {
                _state = value;
                ShouldShowContact = Check(ContactInfo, Address, City, value, ZipCode, Country);
            }
        }

        /// <summary>
        ///     Gets or sets the zip code.
        /// </summary>
        public string ZipCode
        {
            get => _zipCode;
            set
            {
                _zipCode = value;
                ShouldShowContact = Check(ContactInfo, Address, City, State, value, Country);
            }
        }

        /// <summary>
        ///     Gets or sets the country.
        /// </summary>
        public string Country
        {
            get => _country;
            set
            {
                _country = value;
                ShouldShowContact = Check(ContactInfo, Address, City, State, ZipCode, value);
            }
        }

        /// <summary>
        ///     Checks if should be shown by any field from support block
        /// </summary>
        public bool ShouldShowSupport { get; private set; }

        /// <summary>
        ///     Gets or sets the phone number.
        /// </summary>
        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                _phoneNumber = value;
                // Support block: true when phone, email or website has a non-blank value.
                ShouldShowSupport = Check(value, EmailAddress, Website);
            }
        }

        /// <summary>
        ///     Gets or sets the email address.
        /// </summary>
        public string EmailAddress
        {
            get => _emailAddress;
            set
            {
                _emailAddress = value;
                ShouldShowSupport = Check(PhoneNumber, value, Website);
            }
        }

        /// <summary>
        ///     Gets or sets the website.
        /// </summary>
        public string Website
        {
            get => _website;
            set
            {
                _website = value;
                ShouldShowSupport = Check(PhoneNumber, EmailAddress, value);
            }
        }

        /// <summary>
        ///     Checks if should be shown by any field from connect block
        /// </summary>
        public bool ShouldShowConnect { get; private set; }

        /// <summary>
        ///     Gets or sets the link to the facebook link.
        /// </summary>
        public string FacebookLink
        {
            get => _facebookLink;
            set
            {
                _facebookLink = value;
                // Connect block: true when any of the four social links has a non-blank value. A
                // new link field must be added to all four of these calls and to its own setter.
                ShouldShowConnect = Check(value, LinkedinLink, TwitterLink, YoutubeLink);
            }
        }

        /// <summary>
        ///     Gets or sets the linkedin link.
        /// </summary>
        public string LinkedinLink
        {
            get => _linkedinLink;
            set
            {
                _linkedinLink = value;
                ShouldShowConnect = Check(FacebookLink, value, TwitterLink, YoutubeLink);
            }
        }

        /// <summary>
        ///     Gets or sets the twitter link.
        /// </summary>
        public string TwitterLink
        {
            get => _twitterLink;
            set
            {
                _twitterLink = value;
                ShouldShowConnect = Check(FacebookLink, LinkedinLink, value, YoutubeLink);
            }
        }

        /// <summary>
        ///     Gets or sets the youtube link.
        /// </summary>
        public string YoutubeLink
        {
            get => _youtubeLink;
            set
            {
                _youtubeLink = value;
                ShouldShowConnect = Check(FacebookLink, LinkedinLink, TwitterLink, value);
            }
        }

        /// <summary>
        /// A value counts only if it has a non-whitespace character, so null, "" and "   " all
        /// count as empty. For example, Address "  " with every other field null gives false.
        /// </summary>
        private static bool Check(params string[] values)
        {
            return values.Any(value => !string.IsNullOrWhiteSpace(value));
        }
    }
}
