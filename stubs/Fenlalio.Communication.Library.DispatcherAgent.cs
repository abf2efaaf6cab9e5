// Stand-in for the communication host's plug-in base class: the host loads an agent and calls SendItem.
using System.Collections.Generic;
using System.Linq;
using Fenlalio.CommonLibrary.Entities.Communications;

namespace Fenlalio.Communication.Library.DispatcherAgent
{
    public abstract class DispatcherAgentBase
    {
        public abstract IEnumerable<DeliveryReport> SendItem(OutboxItem item, IEnumerable<CommunicationAddress> targetRecipients, bool isAsyncCall);

        protected void AddErrorsToDeliveryReportList(List<DeliveryReport> deliveryReports, IEnumerable<CommunicationAddress> targetRecipients, string message)
        {
            deliveryReports.AddRange(targetRecipients.Select(recipient => new DeliveryReport { Recipient = recipient, Message = message }));
        }

        protected void AddSuccessToDeliveryReportList(List<DeliveryReport> deliveryReports, IEnumerable<CommunicationAddress> targetRecipients, AcknowledgeTypeEnum acknowledgeType)
        {
            deliveryReports.AddRange(targetRecipients.Select(recipient => new DeliveryReport { Recipient = recipient, Success = true, AcknowledgeType = acknowledgeType }));
        }
    }
}
