/*
 * Declares one method that returns the application identifier as a string.
 */
namespace Application
{
    public interface IApplicationIdService
    {
        string GetApplicationId();
    }
}
