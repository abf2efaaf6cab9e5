// Stand-in for the NextWay business transaction that creates the contract detail of a procurement contract,
// in the store that the Tendering service reads.
using System.Linq;
using Fenlalio.CommonLibrary.BusinessTransactions;
using NextWay.Entities.Marketplace.Tendering;
using NextWay.Services.Community.Contracts.Tendering;

namespace NextWay.BLTemplate.Entities.Tendering.BusinessTransactions
{
    public class CreateContractDetailFromProcurementContractBusinessTransactionInput
    {
        public ProcurementContract ProcurementContract { get; set; }
        public string QuestionnaireHTML { get; set; }
        public string BudgetSettingsHTMLHash { get; set; }
        public string BudgetCommitmentSettingsHTMLHash { get; set; }
        public bool PublicFilesIsOnExternalStorage { get; set; }
    }

    public class CreateContractDetailFromProcurementContractBusinessTransactionOutput
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public ContractDetailDataContract CreatedContractDetail { get; set; }
    }

    public class CreateContractDetailFromProcurementContractBusinessTransaction : BusinessTransactionBase<CreateContractDetailFromProcurementContractBusinessTransactionInput>
    {
        public CreateContractDetailFromProcurementContractBusinessTransaction(BusinessTransaction context)
        {
        }

        public CreateContractDetailFromProcurementContractBusinessTransactionOutput Output { get; private set; }

        public override void Execute()
        {
            var uniqueIdentifier = Input.ProcurementContract.UniqueIdentifier;
            var details = ContractDetailDataContract.Repository.GetAll();
            if (details.Any(stored => stored.ProcurementContractUniqueIdentifier == uniqueIdentifier))
            {
                Output = new CreateContractDetailFromProcurementContractBusinessTransactionOutput { ErrorMessage = "The contract " + uniqueIdentifier + " has a contract detail already." };
                return;
            }
            var detail = new ContractDetailDataContract { Id = details.Select(stored => stored.Id).DefaultIfEmpty().Max() + 1, ProcurementContractUniqueIdentifier = uniqueIdentifier };
            details.Add(detail);
            ContractDetailDataContract.Repository.SaveAll(details);
            Output = new CreateContractDetailFromProcurementContractBusinessTransactionOutput { Success = true, CreatedContractDetail = detail };
        }
    }
}
