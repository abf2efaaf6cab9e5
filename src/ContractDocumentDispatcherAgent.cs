/*
 * Sends an outbox item to exactly one recipient company through that company's receiver service.
 * The companies service returns the recipient's marketplace configuration for the portal named in
 * appSettings. That configuration code picks a receiver endpoint from the node configurations, and
 * DeliverMessage sends the item there. The result is one list of delivery reports, holding an
 * error or success entry written for the target recipients.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Fenlalio.Communication.Library.DispatcherAgent;
using Fenlalio.CommonLibrary.Common;
using Fenlalio.CommonLibrary.Entities.Communications;
using Fenlalio.CommonLibrary.Entities.Configuration;
using Fenlalio.CommonLibrary.Services.Implementation.Communications;
using Fenlalio.CommonLibrary.Services.Contracts.Implementation;
using Fenlalio.CommonLibrary.Collections;
using Fenlalio.CommonLibrary.SOA;
using NextWay.Services.Community.Contracts.Companies;
using NextWay.Services.Communication.Contracts;


namespace Fenlalio.Communication.Library.ContractDispatcherAgent
{
	//====================================================================================================	
	/// <summary>
	/// Summary description for ContractDocumentDispatcherAgent.
	/// </summary>
	//====================================================================================================
	public class ContractDocumentDispatcherAgent : DispatcherAgentBase
	{
		
		//====================================================================================================	
		/// <summary>
		/// Sends the item.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <param name="targetRecipients">The target recipients.</param>
		/// <param name="isAsyncCall">If set to <c>true</c>, calls will be executed asynchronously.</param>
		/// <returns>
		/// </returns>
		//====================================================================================================	
		public override IEnumerable<DeliveryReport> SendItem(OutboxItem item, IEnumerable<CommunicationAddress> targetRecipients, bool isAsyncCall)
		{
			var operationResultList = new List<DeliveryReport>();

			// A recipient without a CompanyCode field makes First throw. Duplicate company codes
			// are not merged, so two addresses always fail the single-recipient check.
			var companiesList = targetRecipients.Select(addr => addr.Fields.First(fld => fld.Name == AddressFieldNameEnum.CompanyCode).Value).ToList();
			if (companiesList.Count != 1)
			{
				AddErrorsToDeliveryReportList(operationResultList, targetRecipients, "Only one recipient is allowed.");
				return operationResultList;
			}
			
			CustomListDataContract<CompanyGetMarketplaceConfigurationByPortalQueryResultSetDataContract> configurationResult;
			// Errors from the companies service are not caught and reach the caller, but the using
			// block still disposes the client.
			using (CompaniesServiceClient client = new CompaniesServiceClient())
			{
				CompanyGetMarketplaceConfigurationByPortalRequestMessage request = new CompanyGetMarketplaceConfigurationByPortalRequestMessage(new RequestMessageInfo
				{
					ApplicationName = CommonSettings.ApplicationName,
					UserCode = CommonSettings.SystemUserCode,
					CompanyCode = item.CompanyCode
				});
				request.CompanyCodes = new StringListDataRecord(companiesList);
				// A missing PortalCode setting yields null, which is sent as is.
				request.PortalCode = ConfigurationManager.AppSettings["PortalCode"];
				

				var responseMessage = client.CompanyGetMarketplaceConfigurationByPortal(request);

				configurationResult = responseMessage.QueryResult;
			}

			// A null result, or any count other than one, leads to the error branch instead of
			// delivery.
			if (configurationResult != null &&
				configurationResult.Count == 1)
			{
				var marketplaceConfig = configurationResult.Items[0];

				// A blank or whitespace NodePrefix falls back to NodeUniqueId as the key. Two
				// nodes with the same resulting key make ToDictionary throw ArgumentException.
				var configs = NodeConfiguration.Repository.GetAll().ToDictionary(k => string.IsNullOrWhiteSpace(k.NodePrefix) ? k.NodeUniqueId : k.NodePrefix, v => v.ReceiverServiceEndpointName);

				DeliverMessageResponseMessage deliverMessageResponse = null;
				// An unknown configuration code throws KeyNotFoundException here, outside the try
				// below, so it propagates.
				using (ReceiverServiceClient client = new ReceiverServiceClient(configs[marketplaceConfig.MarketplaceConfigurationCode]))
				{
					DeliverMessageRequestMessage request = new DeliverMessageRequestMessage(new RequestMessageInfo
					{
						ApplicationName = CommonSettings.ApplicationName,
						UserCode = CommonSettings.SystemUserCode,
						CompanyCode = item.CompanyCode
					});
					request.Envelope = ReceiverServiceAdapter.Transform(item, targetRecipients);
					request.AcknowledgeType = CommunicationsServiceAdapter.Transform(item.AcknowledgeType);
					request.IsAsyncDelivery = isAsyncCall;

					// Only exceptions from DeliverMessage are turned into error reports; the
					// method then returns at once.
					try
					{
						deliverMessageResponse = client.DeliverMessage(request);
					}
					catch (Exception e)
					{
						AddErrorsToDeliveryReportList(operationResultList, targetRecipients, e.Message);
						return operationResultList;
					}

					// The receiver's acknowledge info, converted back, becomes the success report
					// for all recipients.
					AddSuccessToDeliveryReportList(operationResultList, targetRecipients, CommunicationsServiceAdapter.Transform(deliverMessageResponse.AcknowledgeInfo));
				}
			}
			else
			{
				AddErrorsToDeliveryReportList(operationResultList, targetRecipients, "Only one Receiver service can be reached.");
			}

			return operationResultList;
		}
	}
}
