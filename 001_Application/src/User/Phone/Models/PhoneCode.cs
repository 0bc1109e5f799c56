using System;

namespace Application.User.Phone.Models
{
	public sealed class PhoneCode
	{
		private string _dialCode;

		/// <summary>
		/// Abbreviation of country. Such as "US", "GR", "UK"
		/// </summary>
		public string CountryAbbreviation { get; set; }
		public string CountryName { get; set; }
		/// <summary>
		/// Non-numeric input is ignored and the previous value kept. Both fields change together,
		/// so DialCode and NumericDialCode always agree; for example "44" gives 44.
		/// </summary>
		public string DialCode
		{
			get => _dialCode;
			set
			{
				if (!int.TryParse(value, out var intValue))
				{
					return;
				}

				_dialCode = value;
				NumericDialCode = intValue;
			}
		}

		/// <summary>
		/// URL of the image to be used in UI components.
		/// </summary>
		public Uri FlagIconUrl =>
			new Uri($"{AppConstants.FenleLioBlobStorageUrl}/images/country-flags/png250px/" +
			        $"{CountryAbbreviation.ToLower()}.png");

		/// <summary>
		/// Int value of <see cref="DialCode"/>. It simplifies sorting and searching in UI.
		/// </summary>
		public int NumericDialCode { get; private set; }

		/// <inheritdoc />
		public override string ToString()
		{
			return DialCode ?? "unknown";
		}
	}
}
