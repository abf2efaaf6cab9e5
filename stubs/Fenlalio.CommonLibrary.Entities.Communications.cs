// Stand-in for the Fenlalio common library's communication entities: outbox items, addresses and delivery reports.
using System.Collections.Generic;

namespace Fenlalio.CommonLibrary.Entities.Communications
{
    public enum AddressFieldNameEnum
    {
        CompanyName,
        CompanyCode,
        SoaRecipientSpecificCode
    }

    public enum AcknowledgeTypeEnum
    {
        Delivery,
        ProcessingResult
    }

    public class OutboxItem
    {
        public string CompanyCode { get; set; }
        public string ContentClassName { get; set; }
        public string ContentData { get; set; }
        public AcknowledgeTypeEnum AcknowledgeType { get; set; }
    }

    public class CommunicationAddressField
    {
        public AddressFieldNameEnum Name { get; set; }
        public string Value { get; set; }
    }

    public class CommunicationAddress
    {
        public List<CommunicationAddressField> Fields { get; set; } = new List<CommunicationAddressField>();
    }

    public class DeliveryReport
    {
        public CommunicationAddress Recipient { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
        public AcknowledgeTypeEnum? AcknowledgeType { get; set; }
    }
}
