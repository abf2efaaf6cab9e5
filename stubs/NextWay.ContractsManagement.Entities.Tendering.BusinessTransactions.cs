// Stand-in for the NextWay contracts management business transactions that change a stored procurement contract.
using System;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.CommonLibrary.Collections;
using NextWay.Entities.Marketplace.Tendering;

namespace NextWay.ContractsManagement.Entities.Tendering.BusinessTransactions
{
    public class CloneContractExecutionDocumentsBusinessTransactionInput
    {
        public CustomList<long> AddDocuments { get; set; }
        public CustomList<long> RemoveDocuments { get; set; }
        public string ProcurementContractUniqueIdentifier { get; set; }
    }

    public class SaveIndependentPropertiesProcContractBusinessTransactionInput
    {
        public string ProcurementContractUniqueIdentifier { get; set; }
        public string FiduciaryEntityCode { get; set; }
        public string FiduciaryEntityAccountNumber { get; set; }
        public string FiduciaryEntityNIT { get; set; }
        public long? FiduciaryEntityAttachmentId { get; set; }
    }

    public class CloneContractExecutionDocumentsBusinessTransaction : BusinessTransactionBase<CloneContractExecutionDocumentsBusinessTransactionInput>
    {
        public CloneContractExecutionDocumentsBusinessTransaction(BusinessTransaction context)
        {
        }

        public override void Execute()
        {
            var contract = FindContract(Input.ProcurementContractUniqueIdentifier);
            contract.ContractExecutionDocumentIds.RemoveAll(Input.RemoveDocuments.Contains);
            contract.ContractExecutionDocumentIds.AddRange(Input.AddDocuments.FindAll(id => !contract.ContractExecutionDocumentIds.Contains(id)));
            ProcurementContract.Repository.Save(contract);
        }

        internal static ProcurementContract FindContract(string uniqueIdentifier)
        {
            return ProcurementContract.Repository.GetByUniqueIdentifier(uniqueIdentifier)
                ?? throw new InvalidOperationException("Procurement contract " + uniqueIdentifier + " not found.");
        }
    }

    public class SaveIndependentPropertiesProcContractBusinessTransaction : BusinessTransactionBase<SaveIndependentPropertiesProcContractBusinessTransactionInput>
    {
        public SaveIndependentPropertiesProcContractBusinessTransaction(BusinessTransaction context)
        {
        }

        public override void Execute()
        {
            var contract = CloneContractExecutionDocumentsBusinessTransaction.FindContract(Input.ProcurementContractUniqueIdentifier);
            contract.FiduciaryEntityCode = Input.FiduciaryEntityCode;
            contract.FiduciaryEntityAccountNumber = Input.FiduciaryEntityAccountNumber;
            contract.FiduciaryEntityNIT = Input.FiduciaryEntityNIT;
            contract.FiduciaryEntityAttachmentId = Input.FiduciaryEntityAttachmentId;
            ProcurementContract.Repository.Save(contract);
        }
    }
}
