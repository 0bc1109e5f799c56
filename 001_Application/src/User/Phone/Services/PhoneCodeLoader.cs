using System.Collections.Generic;
using System.Threading.Tasks;
using Application.Dto;
using Application.Services.LoginApi;
using Application.User.Phone.Mapping;
using Application.User.Phone.Models;

using AutoMapper;
using AutoMapper.Configuration;

namespace Application.User.Phone.Services
{
	/// <summary>
	/// Sugar class for <see cref="ISetupMfaApiService"/> to split dependencies.
	/// </summary>
	public sealed class PhoneCodeLoader
	{
		private readonly ISetupMfaApiService _setupMfaService;
		private readonly IMapper _mapper;

		/// <inheritdoc cref="PhoneCodeLoader"/>
		public PhoneCodeLoader(ISetupMfaApiService setupMfaService, MapperConfigurationExpression mapperConfigurationExpression)
		{
			_setupMfaService = setupMfaService;

			// The mapping is added to the shared expression before the configuration is built, so
			// registrations made after this point are not seen by this mapper.
			mapperConfigurationExpression.CreateMap<CountryDto, PhoneCode>()
				.AfterMap<PhoneCodeMappingAction>();

			_mapper = new MapperConfiguration(mapperConfigurationExpression).CreateMapper();
		}

		/// <summary>
		/// Get the list of country codes from remote end, and convert it into local <see cref="PhoneCode"/>.
		/// </summary>
		public async Task<IEnumerable<PhoneCode>> Load()
		{
			// Only the dictionary values are mapped; keys are ignored.
			var countries = await _setupMfaService.GetCountriesListAsync();
			return _mapper.Map<IEnumerable<PhoneCode>>(countries.Values);
		}
	}
}
