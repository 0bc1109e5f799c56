/*
 * AutoMapper after-map step that copies a country's code, name and dial code into a PhoneCode; the
 * PhoneCode setter ignores a non-numeric dial code.
 */
using Application.Dto;
using Application.User.Phone.Models;

using AutoMapper;

namespace Application.User.Phone.Mapping
{
	public sealed class PhoneCodeMappingAction : IMappingAction<CountryDto, PhoneCode>
	{
		/// <inheritdoc />
		public void Process(CountryDto source, PhoneCode destination, ResolutionContext context)
		{
			destination.CountryAbbreviation = source.Code;
			destination.CountryName = source.Name;
			destination.DialCode = source.DialCode;
		}
	}
}
