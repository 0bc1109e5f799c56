/*
 * Two flags that control whether the own and customer published app lists are shown.
 */
namespace Application.Dto
{
    public class PublishedAppsVisibilityDto
    {
        public bool IsMyAppsVisible { get; set; }
        public bool IsCustomerAppsVisible { get; set; }
    }
}
