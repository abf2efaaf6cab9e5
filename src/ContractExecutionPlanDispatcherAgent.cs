/*
 * Delivers an outbox item to exactly one recipient company over the contracts planning topic. It
 * first asks the companies service for that company's marketplace configuration under the
 * configured portal, then maps the configuration code to a receiver service endpoint and sends a
 * transformed envelope there. Control runs in a fixed order: recipient check, configuration
 * lookup, endpoint lookup, delivery. The count checks and a failing delivery call become error
 * reports. Exceptions from the earlier lookups are not caught here.
 */
using NextWay.Services.Community.Contracts.Common;
using NextWay.Services.Community.Contracts.Companies;
using NextWay.Services.Communication.Contracts;

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

using Fenlalio.CommonLibrary.Collections;
using Fenlalio.CommonLibrary.Common;
using Fenlalio.CommonLibrary.Entities.Communications;
using Fenlalio.CommonLibrary.Entities.Configuration;
using Fenlalio.CommonLibrary.SOA;

using Fenlalio.Communication.Library.DispatcherAgent;
using Fenlalio.CommonLibrary.Services.Implementation.Communications;

namespace Fenlalio.Communication.Library.ContractDispatcherAgent
{
    /// <summary>
    /// Demonstrates a dispatcher that can send items on the contracts planning topic
    /// </summary>
    public class ContractExecutionPlanDispatcherAgent : DispatcherAgentBase
    {

        /// <summary>
        /// Builds one report list through the base-class helpers and fills it on one path only,
        /// either with an error or with the success result, never both.
        /// </summary>
        public override IEnumerable<DeliveryReport> SendItem(OutboxItem item, IEnumerable<CommunicationAddress> targetRecipients, bool isAsyncCall)
        {
            // Each recipient address must carry a SoaRecipientSpecificCode field, because First
            // throws InvalidOperationException before any report is written if one lacks it.
            List<DeliveryReport> deliveryReports = new List<DeliveryReport>();
            
            // Get companies list from the extension interface as recipients
            List<string> companiesList = targetRecipients
                .Select(addr => addr.Fields.First(fld => fld.Name == AddressFieldNameEnum.SoaRecipientSpecificCode).Value)
                .ToList();
            // This demo implementation deals with one recipient at a time
            if (companiesList.Count != 1)
            {
                // Two recipients give Count 2 and end here. An empty recipient list also ends
                // here, with Count 0.
                AddErrorsToDeliveryReportList(deliveryReports, targetRecipients, "Only one recipient is allowed.");
                return deliveryReports;
            }
            // Retrieve marketplace configurations for the recipients
            CustomListDataContract<CompanyGetMarketplaceConfigurationByPortalQueryResultSetDataContract> marketplaceConfigurationList = null;
            // This call is outside any try, so a service fault propagates out of SendItem instead
            // of becoming a report. The client is disposed when the block ends.
            using (var client = new CompaniesServiceClient())
            {
                var request = new CompanyGetMarketplaceConfigurationByPortalRequestMessage(new RequestMessageInfo
                {
                    ApplicationName = CommonSettings.ApplicationName,
                    UserCode = CommonSettings.SystemUserCode, /* code of the user executing this request */
                    CompanyCode = item.CompanyCode /* company modifying the information */
                })
                {
                    // The single company code travels as a list. AppSettings returns null for
                    // PortalCode when the key is absent.
                    CompanyCodes = new StringListDataRecord(companiesList),
                    PortalCode = ConfigurationManager.AppSettings["PortalCode"]
                };
                var response = client.CompanyGetMarketplaceConfigurationByPortal(request);
                // A null QueryResult is handled by the check below the same way as a wrong count.
                marketplaceConfigurationList = response.QueryResult;
            }

            // This demo assumes that a direct one-to-one relation
            // There are no fallbacks or failover mechanisms in place
            // The Acknowledge would be validated manually
            if (marketplaceConfigurationList != null && marketplaceConfigurationList.Count == 1)
            {
                var marketplaceConfiguration = marketplaceConfigurationList.Items[0];
                // Cache the dictionary of receiving endpoints
                var receiverEndPointsDictionary = NodeConfigurationGenerated.Repository
                    .GetAll()
                    .ToDictionary(k => string.IsNullOrWhiteSpace(k.NodePrefix) ? k.NodeUniqueId : k.NodePrefix, v => v.ReceiverServiceEndpointName);

                // The endpoint map keys each node by NodePrefix, or by NodeUniqueId when the
                // prefix is null, empty or whitespace. For example, a prefix of "  " with id "N1"
                // is keyed as "N1". ToDictionary throws if two nodes end up with the same key.
                DeliverMessageResponseMessage response = null;
                // MarketplaceConfigurationCode must match one of those keys, otherwise the indexer
                // throws KeyNotFoundException outside the try below.
                using (var client = new ReceiverServiceClient(receiverEndPointsDictionary[marketplaceConfiguration.MarketplaceConfigurationCode]))
                {
                    var request = new DeliverMessageRequestMessage(new RequestMessageInfo
                    {
                        ApplicationName = CommonSettings.ApplicationName,
                        UserCode = CommonSettings.SystemUserCode, /* code of the user executing this request */
                        CompanyCode = item.CompanyCode            /* company modifying the information */

                    })
                    {
                        // The envelope is built from the item together with all recipients. The
                        // acknowledge type is converted through Transform, and the async flag is
                        // passed as given.
                        Envelope = ReceiverServiceAdapter.Transform(item, targetRecipients),
                        AcknowledgeType = item.AcknowledgeType.Transform(),
                        IsAsyncDelivery = isAsyncCall
                    };
                    // Only the delivery call is guarded. Its exception message becomes the error
                    // text, and the early return skips the success report.
                    try
                    {
                        response = client.DeliverMessage(request);
                    }
                    catch (Exception ex)
                    {
                        AddErrorsToDeliveryReportList(deliveryReports, targetRecipients, ex.Message);
                        return deliveryReports;
                    }
                    // Reached only when DeliverMessage returned. The response's acknowledge info
                    // is converted and handed to the success helper with the recipients.
                    AddSuccessToDeliveryReportList(deliveryReports, targetRecipients, response.AcknowledgeInfo.Transform());
                }
            }
            else
            {
                // No configuration, several configurations or a null result all end here with the
                // same error text.
                AddErrorsToDeliveryReportList(deliveryReports, targetRecipients, "Only one Receiver service can be reached.");
            }
            return deliveryReports;
        }

    }

}
