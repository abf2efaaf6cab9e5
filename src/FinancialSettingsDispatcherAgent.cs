/*
 * Applies an outbox item locally instead of forwarding it. The item's content is parsed as XML,
 * and fields under a DataFields root feed a business transaction that saves fiduciary entity
 * details for a procurement contract. The transaction runs under whatever
 * BusinessTransaction.CurrentContext holds at call time. After a single-recipient check, success
 * is reported with a ProcessingResult acknowledgement once Execute returns. Any exception inside
 * the transaction block becomes an error report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Fenlalio.CommonLibrary.Entities.Communications;
using Fenlalio.Communication.Library.DispatcherAgent;
using Fenlalio.CommonLibrary.SOA;
using Fenlalio.CommonLibrary.BusinessTransactions;
using NextWay.ContractsManagement.Entities.Tendering.BusinessTransactions;

namespace Fenlalio.Communication.Library.ContractDispatcherAgent
{
    /// <summary>
    /// Dispatcher agent that implements the module subscriber in Core Services.
    /// </summary>
    public class FinancialSettingsDispatcherAgent : DispatcherAgentBase
    {
        /// <summary>
        /// The recipient code is read only for the count check and is not passed to the
        /// transaction.
        /// </summary>
        public override IEnumerable<DeliveryReport> SendItem(OutboxItem item, IEnumerable<CommunicationAddress> targetRecipients, bool isAsyncCall)
        {
            List<DeliveryReport> deliveryReports = new List<DeliveryReport>();

            // Get companies list from the extension interface as recipients
            List<string> companiesList = targetRecipients
                .Select(addr => addr.Fields.First(fld => fld.Name == AddressFieldNameEnum.SoaRecipientSpecificCode).Value)
                .ToList();
            // This demo implementation deals with one recipient at a time
            if (companiesList.Count != 1)
            {
                AddErrorsToDeliveryReportList(deliveryReports, targetRecipients, "Only one recipient is allowed.");
                return deliveryReports;
            }

            XmlDocument xmlDocument = new XmlDocument();
            // LoadXml runs before the try, so malformed ContentData throws XmlException out of
            // SendItem instead of producing a report.
            xmlDocument.LoadXml(item.ContentData);

            try
            {
                using (SaveIndependentPropertiesProcContractBusinessTransaction businessTransaction = new SaveIndependentPropertiesProcContractBusinessTransaction(BusinessTransaction.CurrentContext))
                {
                    businessTransaction.Input = new SaveIndependentPropertiesProcContractBusinessTransactionInput();

                    // The element indexers return null for a missing element, so an absent
                    // DataFields root or child causes a NullReferenceException, caught below as an
                    // error report. InnerXml keeps any nested markup as text.
                    businessTransaction.Input.ProcurementContractUniqueIdentifier = xmlDocument["DataFields"]["ProcurementContractUniqueIdentifier"].InnerXml;
                    
                    businessTransaction.Input.FiduciaryEntityCode = xmlDocument["DataFields"]["FiduciaryEntityCode"].InnerXml;
                    
                    businessTransaction.Input.FiduciaryEntityAccountNumber = xmlDocument["DataFields"]["FiduciaryEntityAccountNumber"].InnerXml;
                    
                    businessTransaction.Input.FiduciaryEntityNIT = xmlDocument["DataFields"]["FiduciaryEntityNIT"].InnerXml;
                    
                    // An empty attachment element stores null. Otherwise the text must parse as a
                    // 64-bit integer: "42" gives 42, while "4x" makes Convert.ToInt64 throw
                    // FormatException.
                    if (!string.IsNullOrEmpty(xmlDocument["DataFields"]["FiduciaryEntityAttachmentId"].InnerXml))
                    {
                        businessTransaction.Input.FiduciaryEntityAttachmentId = Convert.ToInt64(xmlDocument["DataFields"]["FiduciaryEntityAttachmentId"].InnerXml);
                    }
                    else
                    {
                        businessTransaction.Input.FiduciaryEntityAttachmentId = null;
                    }

                    businessTransaction.Execute();
                    // Success is recorded only after Execute returns without throwing.
                    AddSuccessToDeliveryReportList(deliveryReports, targetRecipients, AcknowledgeTypeEnum.ProcessingResult);
                }
            }
            catch (Exception ex)
            {
                // ex.ToString() puts the exception type and stack trace into the report, not just
                // the message.
                AddErrorsToDeliveryReportList(deliveryReports, targetRecipients, ex.ToString());
            }
            return deliveryReports;
        }
    }
}
