// Stand-in for the NextWay Tendering service: finds and saves the stored contract details of procurement contracts.
using System;
using System.Linq;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.Services.Contracts.Implementation;
using Fenlalio.CommonLibrary.SOA;
using NextWay.Services.Community.Contracts.Common;

namespace NextWay.Services.Community.Contracts.Tendering
{
    public class EntityDataContract
    {
        public long Id { get; set; }
    }

    public class CUDListDataContract<TCreate>
    {
        public CustomListDataContract<EntityDataContract> ExistingEntities { get; set; }
        public CustomListDataContract<long> DeletedEntities { get; set; }
        public CustomListDataContract<TCreate> NewEntities { get; set; }
    }

    public class ResponsibleForPaymentAuthorizationCreateDataContract
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public string TypeOfDocument { get; set; }
        public string DocumentNumber { get; set; }
        public long ContractDetailResponsiblesForPaymentAuthorizationId { get; set; }
        public bool WasNotified { get; set; }
    }

    public class ResponsibleForPaymentAuthorizationCUDListDataContract : CUDListDataContract<ResponsibleForPaymentAuthorizationCreateDataContract>
    {
    }

    public class AssignationHistoryItemCreateDataContract
    {
        public string Name { get; set; }
        public string Position { get; set; }
        public string ChangedBy { get; set; }
        public DateTime FollowUpDate { get; set; }
    }

    public class AssignationHistoryItemCUDListDataContract : CUDListDataContract<AssignationHistoryItemCreateDataContract>
    {
    }

    public class AssignationHistoryDataContract
    {
        public AssignationHistoryItemCUDListDataContract Items { get; set; }
    }

    public class ContractDetailDataContract
    {
        public long Id { get; set; }
        public string ProcurementContractUniqueIdentifier { get; set; }
        public string ExpenditureApproverName { get; set; }
        public string ExpenditureApproverTypeOfDocument { get; set; }
        public string ExpenditureApproverDocumentNumber { get; set; }
        public string SupervisorName { get; set; }
        public string SupervisorTypeOfDocument { get; set; }
        public string SupervisorDocumentNumber { get; set; }
        public ResponsibleForPaymentAuthorizationCUDListDataContract ResponsiblesForPaymentAuthorization { get; set; }
        public AssignationHistoryDataContract AssignationHistory { get; set; }

        public static readonly EntityRepository<ContractDetailDataContract> Repository = new EntityRepository<ContractDetailDataContract>("ContractDetail");
    }

    public class GetContractDetailByProcurementContractUniqueIdentifierRequestMessage : RequestMessage
    {
        public GetContractDetailByProcurementContractUniqueIdentifierRequestMessage(RequestMessageInfo messageInfo) : base(messageInfo)
        {
        }

        public string ProcurementContractUniqueIdentifier { get; set; }
    }

    public class SaveContractDetailRequestMessage : RequestMessage
    {
        public SaveContractDetailRequestMessage(RequestMessageInfo messageInfo) : base(messageInfo)
        {
        }

        public ContractDetailDataContract ContractDetail { get; set; }
    }

    public class TenderingServiceClient : ServiceClientBase
    {
        public QueryResponseMessage<ContractDetailDataContract> GetContractDetailByProcurementContractUniqueIdentifier(GetContractDetailByProcurementContractUniqueIdentifierRequestMessage request)
        {
            return new QueryResponseMessage<ContractDetailDataContract>
            {
                QueryResult = ContractDetailDataContract.Repository.GetAll().FirstOrDefault(stored => stored.ProcurementContractUniqueIdentifier == request.ProcurementContractUniqueIdentifier)
            };
        }

        public void SaveContractDetail(SaveContractDetailRequestMessage request)
        {
            ContractDetailDataContract.Repository.Save(request.ContractDetail, stored => stored.Id == request.ContractDetail.Id);
        }
    }
}
