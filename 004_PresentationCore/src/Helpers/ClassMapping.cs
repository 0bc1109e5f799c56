/*
 * Extension methods that copy application-layer DTOs into presentation models and back. The
 * branding mapping flattens the DTO's nested contact record into a new contact model. The country
 * methods translate between CountryDto and CountryModel, building a flag image URL from the
 * country code on the way in. The list overload reuses the single-item mapping, so null entries in
 * the input become null entries in the output.
 */
using System.Collections.Generic;
using System.Linq;
using Application.Dto;
using Application.Models;
using Presentation.Core.Models;

namespace Presentation.Core.Helpers
{
    public static class ClassMapping
    {
        public static BrandingModel MapToBrandingModel(this BrandingDto dto)
        {
            // A missing ContactInformation still yields a contact model, with every field left
            // null by the null-conditional reads.
            var contactInformation = new BrandingContactInformationModel
            {
                ContactInfo = dto.ContactInformation?.ContactInfo,
                Address = dto.ContactInformation?.Address,
                City = dto.ContactInformation?.City,
                State = dto.ContactInformation?.State,
                Country = dto.ContactInformation?.Country,
                ZipCode = dto.ContactInformation?.ZipCode,
                PhoneNumber = dto.ContactInformation?.PhoneNumber,
                EmailAddress = dto.ContactInformation?.EmailAddress,
                Website = dto.ContactInformation?.Website,
                FacebookLink = dto.ContactInformation?.FacebookLink,
                LinkedinLink = dto.ContactInformation?.LinkedinLink,
                TwitterLink = dto.ContactInformation?.TwitterLink,
                YoutubeLink = dto.ContactInformation?.YoutubeLink
            };

            return new BrandingModel
            {
                BackgroundColor = dto?.BackgroundColor,
                IsActive = dto.IsActive,
                Logo = dto?.Logo,
                UseInvertedColorScheme = dto.UseInvertedColorScheme,
                ContactInformation = contactInformation
            };
        }

        public static CountryModel MapCountryDtoToView(this CountryDto dto)
        {
            if (dto == null)
                return null;
            // The image URL embeds the lowercased code, so Code "US" ends the path with "us.png";
            // IsSelected keeps its default false.
            return new CountryModel
            {
                ImageUrl = $"https://flags.example/images/country-flags/png250px/{dto.Code.ToLower()}.png",
                Name = dto.Name,
                DialCode = dto.DialCode,
                CountryCode = dto.Code
            };
        }

        /// <summary>
        /// ImageUrl and IsSelected are not carried back into the DTO.
        /// </summary>
        public static CountryDto MapCountryViewToDto(this CountryModel model)
        {
            if (model == null)
                return null;
            return new CountryDto
            {
                Name = model.Name,
                DialCode = model.DialCode,
                Code = model.CountryCode
            };
        }

        public static List<CountryModel> MapCountryDtoListToListViews(this IEnumerable<CountryDto> listDto)
        {
            return listDto.Select(dto => MapCountryDtoToView(dto)).ToList();
        }
    }
}
