/*
 * Delivers an outbox item to one receiver node, chosen through the recipient company's marketplace
 * configuration, and reports failures as delivery reports. SendItem reads each recipient's
 * SOA-specific code and asks the companies service for that company's marketplace configuration on
 * the configured portal. It then maps the configuration code to a receiver endpoint name from the
 * node configuration repository and sends the item through that endpoint.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using NextWay.Services.Community.Contracts.Companies;
using Fenlalio.CommonLibrary.Common;
using Fenlalio.CommonLibrary.Entities.Communications;
using Fenlalio.CommonLibrary.Services.Implementation.Communications;
using System.Configuration;
using NextWay.Services.Communication.Contracts;
using Fenlalio.CommonLibrary.Collections;
using Fenlalio.CommonLibrary.Entities.Configuration;
using Fenlalio.CommonLibrary.SOA;
using Fenlalio.Communication.Library.DispatcherAgent;

#endregion

namespace Fenlalio.Communication.Library.ContractDispatcherAgent
{
	public class SupplierWarrantyDispatcherAgent : DispatcherAgentBase
	{
		public override IEnumerable<DeliveryReport> SendItem(OutboxItem item, IEnumerable<CommunicationAddress> targetRecipients, bool isAsyncCall)
		{
			List<DeliveryReport> deliveryReports = new List<DeliveryReport>();

			// Every recipient must carry a SoaRecipientSpecificCode field; First throws if one
			// lacks it, before any report is built.
			var companyCodes =
				targetRecipients.Select(
					addr => addr.Fields.First(fld => fld.Name == AddressFieldNameEnum.SoaRecipientSpecificCode).Value).ToList();

			// Codes are counted without removing duplicates, so two recipients sharing one code
			// are rejected, as is an empty recipient list.
			if (companyCodes.Count != 1)
				{
					AddErrorsToDeliveryReportList(deliveryReports,
												targetRecipients, "Only one recipient is allowed.");

					return deliveryReports;
				}

			CustomListDataContract<CompanyGetMarketplaceConfigurationByPortalQueryResultSetDataContract> companyMarketPlaces = null;
			using (CompaniesServiceClient companyClient = new CompaniesServiceClient())
			{
				var query = new CompanyGetMarketplaceConfigurationByPortalRequestMessage(

						new RequestMessageInfo
							{
								ApplicationName = CommonSettings.ApplicationName,
								UserCode = CommonSettings.SystemUserCode,
								CompanyCode = item.CompanyCode
							})
					{
						// The PortalCode app setting scopes the lookup to the portal this process
						// is configured for.
						CompanyCodes = new StringListDataRecord(companyCodes),
						PortalCode = ConfigurationManager.AppSettings["PortalCode"]
					};

				var response = companyClient.CompanyGetMarketplaceConfigurationByPortal(query);
				companyMarketPlaces = response.QueryResult;
			}

			// A null result or any count other than one gives an error report for the recipients,
			// and no endpoint is contacted.
			if (companyMarketPlaces != null && companyMarketPlaces.Count == 1)
			{
				var marketplaceConfiguration = companyMarketPlaces.Items[0];

				//get end point's name
				var nodeConfsByMarketPlaceCodes = NodeConfiguration.Repository.GetAll().ToDictionary(k => string.IsNullOrWhiteSpace(k.NodePrefix) ? k.NodeUniqueId : k.NodePrefix,
				                                                                                    v =>
				                                                                                    v.
					                                                                                   ReceiverServiceEndpointName
					);

				DeliverMessageResponseMessage response = null;

                // Endpoint names are keyed by NodePrefix, or by NodeUniqueId when the prefix is
                // blank; ToDictionary throws on a repeated key and the indexer throws when no node
                // matches the code, both outside the try below.
                using (ReceiverServiceClient receiverClient = new ReceiverServiceClient(nodeConfsByMarketPlaceCodes[marketplaceConfiguration.MarketplaceConfigurationCode]))
                {
                    var request = new DeliverMessageRequestMessage(new RequestMessageInfo
                    {
                        ApplicationName = CommonSettings.ApplicationName,
                        UserCode = CommonSettings.SystemUserCode,
                        CompanyCode = item.CompanyCode
                    })
                    {
                        Envelope = ReceiverServiceAdapter.Transform(item, targetRecipients),
                        AcknowledgeType = CommunicationsServiceAdapter.Transform(item.AcknowledgeType),
                        IsAsyncDelivery = isAsyncCall
                    };
                    // Only a failure of DeliverMessage becomes an error report carrying the
                    // exception message, and the early return keeps a success report from
                    // following.
                    try
                    {
                        response = receiverClient.DeliverMessage(request);
                    }
                    catch (Exception exception)
                    {
                        AddErrorsToDeliveryReportList(deliveryReports,
                                                            targetRecipients, exception.Message);
                        return deliveryReports;
                    }
                    // The response's acknowledge info is passed with the whole recipient list.
                    AddSuccessToDeliveryReportList(deliveryReports, targetRecipients, CommunicationsServiceAdapter.Transform(response.AcknowledgeInfo));
                    
                }
			}
			else
			{
				AddErrorsToDeliveryReportList(deliveryReports, targetRecipients, "Only one Receiver service can be reached.");
			}

			return deliveryReports;
		}
	}
}
