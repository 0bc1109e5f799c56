/*
 * Lists the deployment environments the application can tell apart, with Other as a catch-all.
 */
namespace Application
{
    public enum AppEnvironment
    {
        Production,
        TestQA,
        Staging,
        Other,
    }
}
