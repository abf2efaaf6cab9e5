// Stand-in for the Receiver service of a marketplace node: a delivered envelope is recorded in the
// data folder under the node's endpoint name, and acknowledged with the acknowledge type asked for.
using System.Collections.Generic;
using System.Linq;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.Entities.Communications;
using Fenlalio.CommonLibrary.Services.Contracts.Implementation;
using Fenlalio.CommonLibrary.SOA;

namespace NextWay.Services.Communication.Contracts
{
    public enum MessageAcknowledgeTypeEnum
    {
        Delivery,
        ProcessingResult
    }

    public class Envelope
    {
        public string SenderCompanyCode { get; set; }
        public string ContentClassName { get; set; }
        public string ContentData { get; set; }
        public List<CommunicationAddress> Recipients { get; set; }
    }

    public class AcknowledgeInfo
    {
        public MessageAcknowledgeTypeEnum AcknowledgeType { get; set; }
    }

    public class DeliverMessageRequestMessage : RequestMessage
    {
        public DeliverMessageRequestMessage(RequestMessageInfo messageInfo) : base(messageInfo)
        {
        }

        public Envelope Envelope { get; set; }
        public MessageAcknowledgeTypeEnum AcknowledgeType { get; set; }
        public bool IsAsyncDelivery { get; set; }
    }

    public class DeliverMessageResponseMessage
    {
        public AcknowledgeInfo AcknowledgeInfo { get; set; }
    }

    public class ReceiverServiceClient : ServiceClientBase
    {
        private readonly EntityRepository<Envelope> node;

        public ReceiverServiceClient(string endpointConfigurationName)
        {
            node = new EntityRepository<Envelope>(endpointConfigurationName);
        }

        public DeliverMessageResponseMessage DeliverMessage(DeliverMessageRequestMessage request)
        {
            node.SaveAll(node.GetAll().Append(request.Envelope));
            return new DeliverMessageResponseMessage { AcknowledgeInfo = new AcknowledgeInfo { AcknowledgeType = request.AcknowledgeType } };
        }
    }
}
