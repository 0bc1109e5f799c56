/*
 * Declares one parameterless internet-connection check that returns nothing.
 */
namespace Common.Network
{
    public interface IConnectivityCheck
    {
        void CheckInternetConnection();
    }
}
