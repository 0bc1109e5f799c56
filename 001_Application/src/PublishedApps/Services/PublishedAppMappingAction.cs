using Application.Apps.Models;
using Application.PublishedApps.Models;
using AutoMapper;
using Domain.PublishedApp;

namespace Application.PublishedApps.Services
{
	/// <summary>
	/// Copies what the property map leaves out: the icon, and the fields that only a customer's
	/// app answer carries.
	/// </summary>
	public sealed class PublishedAppMappingAction : IMappingAction<PublishedAppDto, CustomerPublishedApp>
	{
		/// <inheritdoc />
		public void Process(PublishedAppDto source, CustomerPublishedApp destination, ResolutionContext context)
		{
			destination.Icon = new Icon { Data = source.Icon };

			if (source is CustomerPublishedAppDto customerApp)
			{
				destination.IsActive = customerApp.IsActive;
				destination.DomainName = customerApp.DomainName;
				destination.NumberOfGroups = customerApp.NumberOfGroups;
				destination.NumberOfUsers = customerApp.NumberOfUsers;
			}
		}
	}
}
