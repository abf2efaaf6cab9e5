// Stand-in for the Fenlalio common library's adapters between communication entities and the Receiver service's contracts.
using System;
using System.Collections.Generic;
using System.Linq;
using Fenlalio.CommonLibrary.Entities.Communications;
using NextWay.Services.Communication.Contracts;

namespace Fenlalio.CommonLibrary.Services.Implementation.Communications
{
    public static class ReceiverServiceAdapter
    {
        public static Envelope Transform(OutboxItem item, IEnumerable<CommunicationAddress> targetRecipients)
        {
            return new Envelope
            {
                SenderCompanyCode = item.CompanyCode,
                ContentClassName = item.ContentClassName,
                ContentData = item.ContentData,
                Recipients = targetRecipients.ToList()
            };
        }
    }

    public static class CommunicationsServiceAdapter
    {
        public static MessageAcknowledgeTypeEnum Transform(this AcknowledgeTypeEnum acknowledgeType)
        {
            return Enum.Parse<MessageAcknowledgeTypeEnum>(acknowledgeType.ToString());
        }

        public static AcknowledgeTypeEnum Transform(this AcknowledgeInfo acknowledgeInfo)
        {
            return Enum.Parse<AcknowledgeTypeEnum>(acknowledgeInfo.AcknowledgeType.ToString());
        }
    }
}
