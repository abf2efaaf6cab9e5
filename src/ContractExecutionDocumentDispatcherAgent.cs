/*
 * Applies contract changes carried by an outbox item, then forwards the item through the base
 * contract-document dispatcher. The payload is resolved to XML, fetching it from the archive when
 * the content is an archive reference, and deserialized into the set of changes. Added and removed
 * execution documents are cloned through a business transaction first. The contract detail is then
 * read, edited and saved through the tendering service, and only after both steps succeed is the
 * base SendItem called. The item's ContentData is swapped for the resolved XML while it is
 * processed and restored before forwarding.
 */
using NextWay.Archive.Client;
using NextWay.Entities.Marketplace.Tendering;
using NextWay.ContractsManagement.Entities.Tendering.BusinessTransactions;
using NextWay.Services.Community.Contracts.Tendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Fenlalio.CommonLibrary.Collections;
using Fenlalio.CommonLibrary.Common;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.Entities.Communications;
using Fenlalio.CommonLibrary.Entities.Documents;
using Fenlalio.CommonLibrary.SOA;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.Communication.Library.DispatcherAgent;

namespace Fenlalio.Communication.Library.ContractDispatcherAgent
{
    /// <summary>
    /// Extends the contract document agent by updating the contract itself before the item is sent
    /// on.
    /// </summary>
    public class ContractExecutionDocumentDispatcherAgent : ContractDocumentDispatcherAgent
    {

        /// <summary>
        /// Returns either the error reports built when a contract update throws, in which case
        /// nothing is sent, or the reports from the base SendItem.
        /// </summary>
        public override IEnumerable<DeliveryReport> SendItem(OutboxItem item, IEnumerable<CommunicationAddress> targetRecipients, bool isAsyncCall)
        {

            List<DeliveryReport> result = new List<DeliveryReport>();
            DataToBeModifiedOnTheContract data = new DataToBeModifiedOnTheContract();

            // Keeps the content as received, so the base dispatcher later gets the archive
            // reference rather than the expanded XML.
            var savedString = item.ContentData;
            // Content with this prefix is an archive key, not XML; the bytes fetched for it are
            // decoded as UTF-8 and replace ContentData. Null content skips this step and goes
            // straight to deserialization.
            if (item.ContentData != null && item.ContentData.StartsWith("CommunicationServiceItem."))
            {
                ClientArchive archive = new ClientArchive();
                byte[] binaryData = archive.RetrieveNIEData(item.ContentData);
                var encoder = new UTF8Encoding();
                item.ContentData = encoder.GetString(binaryData);
            }

            // Runs outside the try block, so a failure while fetching or parsing the payload
            // reaches the caller instead of becoming a delivery report.
            data.DeserializeFromXml(item.ContentData);

            var added = data.ContractExecutionDocumentsAdded;
            var deleted = data.ContractExecutionDocumentsRemoved;
            var contractIdentifier = data.ContractUniqueIdentifier;
            try
            {
                // The clone transaction runs only when at least one document was added or removed.
                // With 0 added and 0 removed it is skipped, but the contract detail is still
                // updated.
                if (added.Count > 0 || deleted.Count > 0)
                {
                    this.CloneContractExecutionDocuments(added, deleted, contractIdentifier);
                }
                this.UpdateContractDetail(data);
            }
            catch (Exception ex)
            {
                // Only the exception message is recorded for the recipients. At this point
                // ContentData still holds the resolved XML, because the restore below is not
                // reached.
                base.AddErrorsToDeliveryReportList(result, targetRecipients, ex.Message);
                return result;
            }

            // Relabels the item so the base dispatcher handles it as a contract document, and puts
            // back the original content.
            item.ContentClassName = "ContractDocument";
            item.ContentData = savedString;
            result = base.SendItem(item, targetRecipients, isAsyncCall).ToList();
            return result;
        }

        /// <summary>
        /// Reads the contract detail by the contract's unique identifier, applies the three copy
        /// steps and saves it, all under the system user and company from CommonSettings. If the
        /// service returns no response or no result, nothing is saved and no error is raised.
        /// </summary>
        private void UpdateContractDetail(DataToBeModifiedOnTheContract data)
        {
            ContractDetailDataContract contractDetail = null;
            // Reading and saving each use their own client, and each client is disposed when its
            // block ends.
            using (TenderingServiceClient client = new TenderingServiceClient())
            {
                GetContractDetailByProcurementContractUniqueIdentifierRequestMessage message = new GetContractDetailByProcurementContractUniqueIdentifierRequestMessage(new RequestMessageInfo
                {
                    ApplicationName = CommonSettings.ApplicationName,
                    UserCode = CommonSettings.SystemUserCode,
                    CompanyCode = CommonSettings.SystemCompanyCode
                });
                message.ProcurementContractUniqueIdentifier = data.ContractUniqueIdentifier;
                var response = client.GetContractDetailByProcurementContractUniqueIdentifier(message);
                if (response != null && response.QueryResult != null)
                    contractDetail = response.QueryResult;
            }
            if (contractDetail != null)
            {
                // None of the helpers assigns contractDetail itself; they only change its members.
                // All three run before the single save.
                CopyFollowUpResponsabilities(ref contractDetail, data);

                CopyResponsibleForPaymentAuthorization(ref contractDetail, data);
                CopyAssignationHistory(ref contractDetail, data);
                using (TenderingServiceClient client = new TenderingServiceClient())
        {
                    var msg = new SaveContractDetailRequestMessage(new RequestMessageInfo
                    {
                        ApplicationName = CommonSettings.ApplicationName,
                        UserCode = CommonSettings.SystemUserCode,
                        CompanyCode = CommonSettings.SystemCompanyCode
                    });
                    msg.ContractDetail = contractDetail;
                    client.SaveContractDetail(msg);
                }
            }
        }

        /// <summary>
        /// A null change flag counts as changed, so fields are copied when the flag is null or true
        /// and kept only when it is false. For example, with ExpenditureWasChanged false and
        /// SupervisorWasChanged null, only the three supervisor fields are overwritten.
        /// </summary>
        private void CopyFollowUpResponsabilities(ref ContractDetailDataContract contractDetail, DataToBeModifiedOnTheContract procurementContract)
        {
            if (procurementContract.ExpenditureWasChanged == null || procurementContract.ExpenditureWasChanged.Value)
            {
                contractDetail.ExpenditureApproverName = procurementContract.ExpenditureApproverName;
                contractDetail.ExpenditureApproverTypeOfDocument = procurementContract.ExpenditureApproverTypeOfDocument;
                contractDetail.ExpenditureApproverDocumentNumber = procurementContract.ExpenditureApproverDocumentNumber;
            }
            if (procurementContract.SupervisorWasChanged == null || procurementContract.SupervisorWasChanged.Value)
            {
                contractDetail.SupervisorName = procurementContract.SupervisorName;
                contractDetail.SupervisorTypeOfDocument = procurementContract.SupervisorTypeOfDocument;
                contractDetail.SupervisorDocumentNumber = procurementContract.SupervisorDocumentNumber;
            }
        }

        /// <summary>
        /// Replaces the whole list. The Id of each existing entry is added to DeletedEntities, and
        /// every incoming entry becomes a new entity. When existing entries are present but none
        /// arrive, the existing Ids are still added to DeletedEntities and no new entities are
        /// added.
        /// </summary>
        private void CopyResponsibleForPaymentAuthorization(ref ContractDetailDataContract contractDetail, DataToBeModifiedOnTheContract procurementContract)
        {
            if (contractDetail.ResponsiblesForPaymentAuthorization != null && contractDetail.ResponsiblesForPaymentAuthorization.ExistingEntities != null && contractDetail.ResponsiblesForPaymentAuthorization.ExistingEntities.Items != null && contractDetail.ResponsiblesForPaymentAuthorization.ExistingEntities.Items.Any())
            {
                // DeletedEntities is created only when it is missing, so any Ids already in it are
                // kept and the existing ones are appended.
                if (contractDetail.ResponsiblesForPaymentAuthorization.DeletedEntities == null)
                {
                    contractDetail.ResponsiblesForPaymentAuthorization.DeletedEntities = new CustomListDataContract<long>();
                    contractDetail.ResponsiblesForPaymentAuthorization.DeletedEntities.Items = new CustomList<long>();
                }
                foreach (var item in contractDetail.ResponsiblesForPaymentAuthorization.ExistingEntities.Items)
                {
                    contractDetail.ResponsiblesForPaymentAuthorization.DeletedEntities.Add(item.Id);
                }
            }
            if (procurementContract.ResponsiblesForPaymentAuthorization != null && procurementContract.ResponsiblesForPaymentAuthorization.Count() > 0)
            {
                if (contractDetail.ResponsiblesForPaymentAuthorization == null)
                {
                    contractDetail.ResponsiblesForPaymentAuthorization = new ResponsibleForPaymentAuthorizationCUDListDataContract();
                }
                // NewEntities is always rebuilt, so only the incoming entries end up in it.
                contractDetail.ResponsiblesForPaymentAuthorization.NewEntities = new CustomListDataContract<ResponsibleForPaymentAuthorizationCreateDataContract>();
                contractDetail.ResponsiblesForPaymentAuthorization.NewEntities.Items = new CustomList<ResponsibleForPaymentAuthorizationCreateDataContract>();
                foreach (var item in procurementContract.ResponsiblesForPaymentAuthorization)
                {
                    var itemCD = new ResponsibleForPaymentAuthorizationCreateDataContract();
                    itemCD.Name = item.Name;
                    itemCD.Code = item.Code;
                    itemCD.TypeOfDocument = item.TypeOfDocument;
                    itemCD.DocumentNumber = item.DocumentNumber;
                    // Each new entry is tied to the detail being saved through its Id.
                    itemCD.ContractDetailResponsiblesForPaymentAuthorizationId = contractDetail.Id;
                    itemCD.WasNotified = item.WasNotified;
                    contractDetail.ResponsiblesForPaymentAuthorization.NewEntities.Items.Add(itemCD);
                }
            }
            
        }

        /// <summary>
        /// Follows the same replace-all pattern as the payment authorization list, one level deeper
        /// under AssignationHistory.Items. Unlike that list, DeletedEntities is always recreated
        /// here, so any earlier content in it is discarded.
        /// </summary>
        private void CopyAssignationHistory(ref ContractDetailDataContract contractDetail, DataToBeModifiedOnTheContract procurementContract)
        {
            if (contractDetail.AssignationHistory != null && contractDetail.AssignationHistory.Items != null && contractDetail.AssignationHistory.Items.ExistingEntities != null && contractDetail.AssignationHistory.Items.ExistingEntities.Items != null && contractDetail.AssignationHistory.Items.ExistingEntities.Items.Any())
            {
                contractDetail.AssignationHistory.Items.DeletedEntities = new CustomListDataContract<long>();
                contractDetail.AssignationHistory.Items.DeletedEntities.Items = new CustomList<long>();
                foreach (var item in contractDetail.AssignationHistory.Items.ExistingEntities.Items)
                {
                    contractDetail.AssignationHistory.Items.DeletedEntities.Add(item.Id);
                }
            }

            // Builds the missing containers so that incoming history can be attached even when the
            // stored detail had none.
            if (procurementContract.AssignationHistory != null && procurementContract.AssignationHistory.Items != null && procurementContract.AssignationHistory.Items.Count() > 0)
            {
                if (contractDetail.AssignationHistory == null)
                {
                    contractDetail.AssignationHistory = new AssignationHistoryDataContract();
                }
                if (contractDetail.AssignationHistory.Items == null)
                {
                    contractDetail.AssignationHistory.Items = new AssignationHistoryItemCUDListDataContract();
                }
                contractDetail.AssignationHistory.Items.NewEntities = new CustomListDataContract<AssignationHistoryItemCreateDataContract>();
                contractDetail.AssignationHistory.Items.NewEntities.Items = new CustomList<AssignationHistoryItemCreateDataContract>();
                foreach (var item in procurementContract.AssignationHistory.Items)
                {
                    var itemCD = new AssignationHistoryItemCreateDataContract();
                    itemCD.Name = item.Name;
                    itemCD.Position = item.Position;
                    itemCD.ChangedBy = item.ChangedBy;
                    itemCD.FollowUpDate = item.FollowUpDate;
                    contractDetail.AssignationHistory.Items.NewEntities.Items.Add(itemCD);
                }
            }
        }

        /// <summary>
        /// Reduces both document lists to their Ids and passes them, with the contract identifier,
        /// to the clone transaction. For example, added documents with Ids 5 and 9 and no removed
        /// documents give AddDocuments [5, 9] and an empty RemoveDocuments.
        /// </summary>
        private void CloneContractExecutionDocuments(EntityList<Document> contractExecutionDocumentsAdded, EntityList<Document> contractExecutionDocumentsRemoved, string contractIdentifier)
        {
            CustomList<long> addDocumentsList = new CustomList<long>();
            CustomList<long> removeDocumentsList = new CustomList<long>();

            foreach (var item in contractExecutionDocumentsAdded)
            {
                addDocumentsList.Add(item.Id);
            }
            foreach (var item in contractExecutionDocumentsRemoved)
            {
                removeDocumentsList.Add(item.Id);
            }
            // Runs inside BusinessTransaction.CurrentContext, and the transaction is disposed
            // after Execute. An exception from Execute reaches SendItem, which turns it into error
            // reports.
            using (CloneContractExecutionDocumentsBusinessTransaction bt = new CloneContractExecutionDocumentsBusinessTransaction(BusinessTransaction.CurrentContext))
            {
                bt.Input = new CloneContractExecutionDocumentsBusinessTransactionInput
                {
                    AddDocuments = addDocumentsList,
                    RemoveDocuments = removeDocumentsList,
                    ProcurementContractUniqueIdentifier = contractIdentifier
                };
                bt.Execute();
            }
        }
    }
}
