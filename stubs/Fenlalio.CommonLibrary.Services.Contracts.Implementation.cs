// Stand-in for the Fenlalio common library's service contract bases: request messages and service clients.
using System;
using Fenlalio.CommonLibrary.SOA;

namespace Fenlalio.CommonLibrary.Services.Contracts.Implementation
{
    public abstract class RequestMessage
    {
        protected RequestMessage(RequestMessageInfo messageInfo)
        {
            MessageInfo = messageInfo;
        }

        public RequestMessageInfo MessageInfo { get; }
    }

    public abstract class ServiceClientBase : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
