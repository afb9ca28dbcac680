namespace Zalnovia.Core.UDP
{
    public interface ISessionMessageHandler : IBackendSessionMessageHandler, IFrontendSessionMessageHandler
    {
    }
}
