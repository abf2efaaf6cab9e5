// Stand-in for the NextWay marketplace's tendering entities: stored procurement contracts and the changes
// that a contract's modification brings.
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.Entities.Documents;

namespace NextWay.Entities.Marketplace.Tendering
{
    public class ProcurementContractRepository : EntityRepository<ProcurementContract>
    {
        public ProcurementContract GetByUniqueIdentifier(string uniqueIdentifier)
        {
            return GetAll().FirstOrDefault(stored => stored.UniqueIdentifier == uniqueIdentifier);
        }

        public void Save(ProcurementContract contract)
        {
            Save(contract, stored => stored.UniqueIdentifier == contract.UniqueIdentifier);
        }
    }

    public class ProcurementContract
    {
        public static readonly ProcurementContractRepository Repository = new ProcurementContractRepository();

        public string PPI { get; set; }
        public string UniqueIdentifier { get; set; }
        public EntityList<long> ContractExecutionDocumentIds { get; set; } = new EntityList<long>();
        public string FiduciaryEntityCode { get; set; }
        public string FiduciaryEntityAccountNumber { get; set; }
        public string FiduciaryEntityNIT { get; set; }
        public long? FiduciaryEntityAttachmentId { get; set; }
    }

    public class ResponsibleForPaymentAuthorization
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public string TypeOfDocument { get; set; }
        public string DocumentNumber { get; set; }
        public bool WasNotified { get; set; }
    }

    public class AssignationHistoryItem
    {
        public string Name { get; set; }
        public string Position { get; set; }
        public string ChangedBy { get; set; }
        public DateTime FollowUpDate { get; set; }
    }

    public class AssignationHistory
    {
        public EntityList<AssignationHistoryItem> Items { get; set; }
    }

    public class DataToBeModifiedOnTheContract
    {
        public string ContractUniqueIdentifier { get; set; }
        public EntityList<Document> ContractExecutionDocumentsAdded { get; set; } = new EntityList<Document>();
        public EntityList<Document> ContractExecutionDocumentsRemoved { get; set; } = new EntityList<Document>();
        public bool? ExpenditureWasChanged { get; set; }
        public string ExpenditureApproverName { get; set; }
        public string ExpenditureApproverTypeOfDocument { get; set; }
        public string ExpenditureApproverDocumentNumber { get; set; }
        public bool? SupervisorWasChanged { get; set; }
        public string SupervisorName { get; set; }
        public string SupervisorTypeOfDocument { get; set; }
        public string SupervisorDocumentNumber { get; set; }
        public EntityList<ResponsibleForPaymentAuthorization> ResponsiblesForPaymentAuthorization { get; set; }
        public AssignationHistory AssignationHistory { get; set; }

        // Fills this object from its XML form, as XmlSerializer writes it.
        public void DeserializeFromXml(string xml)
        {
            var read = new XmlSerializer(GetType()).Deserialize(new StringReader(xml));
            foreach (var property in GetType().GetProperties())
                property.SetValue(this, property.GetValue(read));
        }
    }
}
