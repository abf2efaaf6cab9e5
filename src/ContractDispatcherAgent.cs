/*
 * Sends an outbox item to exactly one recipient company and returns delivery reports built by the
 * base class helpers. Items whose content class is CreateContractDetailFromProcurementContract are
 * handled locally: the XML content is parsed, the procurement contract is loaded, and a business
 * transaction creates the contract detail. Every other item goes through the marketplace path: the
 * companies service returns the recipient's marketplace configuration for the configured portal,
 * and that configuration code picks a receiver service endpoint from the node configurations. The
 * item is then sent to that endpoint through DeliverMessage.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.Xml;
using NextWay.BLTemplate.Entities.Tendering.BusinessTransactions;
using NextWay.Entities.Marketplace.Tendering;
using NextWay.Services.Community.Contracts.Companies;
using NextWay.Services.Communication.Contracts;
using Fenlalio.Communication.Library.DispatcherAgent;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.CommonLibrary.Common;
using Fenlalio.CommonLibrary.Entities.Communications;
using Fenlalio.CommonLibrary.Entities.Configuration;
using Fenlalio.CommonLibrary.Services.Implementation.Communications;
using Fenlalio.CommonLibrary.Services.Contracts.Implementation;
using Fenlalio.CommonLibrary.Collections;
using Fenlalio.CommonLibrary.SOA;

namespace Fenlalio.Communication.Library.ContractDispatcherAgent
{
	//====================================================================================================	
	/// <summary>
	/// Summary description for ContractDispatcherAgent.
	/// </summary>
	//====================================================================================================
	public class ContractDispatcherAgent : DispatcherAgentBase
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

			// Every recipient must carry a CompanyCode field, or First throws
			// InvalidOperationException. No Distinct is applied, so two addresses with the same
			// company code still count as two and are rejected, as are zero addresses.
			var companiesList = targetRecipients.Select(addr => addr.Fields.First(fld => fld.Name == AddressFieldNameEnum.CompanyCode).Value).ToList();
			if (companiesList.Count != 1)
			{
				AddErrorsToDeliveryReportList(operationResultList, targetRecipients, "Only one recipient is allowed.");
				return operationResultList;
			}

			// This content class returns from inside this block on every path, so the marketplace
			// delivery below never runs for it.
			if (item.ContentClassName == "CreateContractDetailFromProcurementContract")
			{
				var document = new XmlDocument();
				// Malformed content makes LoadXml throw XmlException, which is not caught here and
				// reaches the caller.
				document.LoadXml(item.ContentData);

				// The root element must be DataFields, or the first indexer yields null and the
				// second throws NullReferenceException. Each child element is optional; a missing
				// one leaves its variable null. InnerXml keeps any nested markup as text.
				var identifier = document["DataFields"]["procurementContractUniqueIdentifier"] != null ? document["DataFields"]["procurementContractUniqueIdentifier"].InnerXml : null;
				var questionnaireHash = document["DataFields"]["questionnaireHash"] != null ? document["DataFields"]["questionnaireHash"].InnerXml : null;
				var budgetSettingsHTMLHash = document["DataFields"]["budgetSettingsHTMLHash"] != null ? document["DataFields"]["budgetSettingsHTMLHash"].InnerXml : null;
				var budgetCommitmentSettingsHTMLHash = document["DataFields"]["budgetCommitmentSettingsHTMLHash"] != null ? document["DataFields"]["budgetCommitmentSettingsHTMLHash"].InnerXml : null;
				var publicFilesIsOnExternalStorage = false;
				if (document["DataFields"]["publicFilesIsOnExternalStorage"] != null)
				{
					// Boolean.Parse accepts only true or false, ignoring case and surrounding
					// whitespace; a value such as 1 throws FormatException.
					publicFilesIsOnExternalStorage = Boolean.Parse(document["DataFields"]["publicFilesIsOnExternalStorage"].InnerXml);
				}
				

				// Only the identifier is required; the hash fields may be null and are passed
				// through as they are.
				if (!String.IsNullOrEmpty(identifier))
				{
					var procurementContract = ProcurementContract.Repository.GetByUniqueIdentifier(identifier);

					if (procurementContract == null)
					{
						AddErrorsToDeliveryReportList(operationResultList, targetRecipients, "Contract not found");
						return operationResultList;
					}

					
					string transactionCode = "CreateContractDetailFromProcurementContract";

					// The transaction runs as the system user and system company, not as the
					// item's company.
					ApplicationInfo aInfo = new ApplicationInfo
					{
						ClientApplicationDateTime = DateTime.UtcNow,
						ClientApplicationName = ApplicationNamesEnum.PortalBusinessLayer
					};

					SessionInfo sInfo = new SessionInfo
					{
						ResponsibleUser = CommonSettings.SystemUserCode,
						LoggedCompanyCode = CommonSettings.SystemCompanyCode
					};

					// The buyer-side process code and the document identifier both come from the
					// loaded contract.
					ProcessInfo processInfo = new ProcessInfo
					{
						ProcessCodeBuyerSide = procurementContract.PPI,
						DocumentIdentifier = procurementContract.UniqueIdentifier,
						DocumentType = "NextWay.Entities.Marketplace.Tendering.ProcurementContract"
					};

					var transaction = new CreateContractDetailFromProcurementContractBusinessTransaction(new BusinessTransaction(transactionCode, aInfo, sInfo,
						processInfo, false));

					
					// The finally disposes the transaction on every exit, including the early
					// error returns and any exception from Execute, which still propagates.
					try
					{
						transaction.Input = new CreateContractDetailFromProcurementContractBusinessTransactionInput
						{
							ProcurementContract = procurementContract,
							QuestionnaireHTML = questionnaireHash,
							BudgetSettingsHTMLHash = budgetSettingsHTMLHash,
							BudgetCommitmentSettingsHTMLHash = budgetCommitmentSettingsHTMLHash,
							PublicFilesIsOnExternalStorage = publicFilesIsOnExternalStorage

						};

						transaction.Execute();

						// A transaction that reports failure has its own error message copied into
						// the reports for all recipients.
						if (!transaction.Output.Success)
						{
							AddErrorsToDeliveryReportList(operationResultList, targetRecipients, transaction.Output.ErrorMessage);
							return operationResultList;
						}


						if (transaction.Output.CreatedContractDetail == null)
						{
							AddErrorsToDeliveryReportList(operationResultList, targetRecipients, "An error has ocurred creating Contract Detail!");
							return operationResultList;
						}
					}
					finally
					{
						if (transaction != null)
						{
							transaction.Dispose();
						}
					}


					// Success is always acknowledged as Delivery here, whatever acknowledge type
					// the item requests.
					AddSuccessToDeliveryReportList(operationResultList, targetRecipients, AcknowledgeTypeEnum.Delivery);


				}
				else
				{
					// An empty or missing identifier produces this error without any lookup.
					AddErrorsToDeliveryReportList(operationResultList, targetRecipients, "Data is missing");
				}
				return operationResultList;
			}

			CustomListDataContract<CompanyGetMarketplaceConfigurationByPortalQueryResultSetDataContract> configurationResult;
			// Exceptions from the companies service call are not caught and propagate; the using
			// block still disposes the client.
			using(CompaniesServiceClient client = new CompaniesServiceClient())
			{
				CompanyGetMarketplaceConfigurationByPortalRequestMessage request = new CompanyGetMarketplaceConfigurationByPortalRequestMessage(new RequestMessageInfo
				{
					ApplicationName = CommonSettings.ApplicationName,
					UserCode = CommonSettings.SystemUserCode,
					CompanyCode = item.CompanyCode
				});
				request.CompanyCodes = new StringListDataRecord(companiesList);
				// If PortalCode is not in appSettings, the indexer returns null and that is sent
				// as the portal code.
				request.PortalCode = ConfigurationManager.AppSettings["PortalCode"];
				
				var responseMessage = client.CompanyGetMarketplaceConfigurationByPortal(request);

				configurationResult = responseMessage.QueryResult;
			}

			// Exactly one configuration is accepted; a null result, zero items or several items
			// all produce the error below.
			if (configurationResult != null &&
			    configurationResult.Count == 1)
			{
				var marketplaceConfig = configurationResult.Items[0];

				// Nodes are keyed by NodePrefix, or by NodeUniqueId when the prefix is null or
				// whitespace; a node with a blank prefix and unique id X is keyed X. Duplicate
				// keys make ToDictionary throw ArgumentException.
				var configs = NodeConfiguration.Repository.GetAll().ToDictionary(k => string.IsNullOrWhiteSpace(k.NodePrefix) ? k.NodeUniqueId : k.NodePrefix, v => v.ReceiverServiceEndpointName);

				DeliverMessageResponseMessage deliverMessageResponse = null;
				// If the configuration code matches no node key, the indexer throws
				// KeyNotFoundException before any client is created.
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
					// isAsyncCall is passed through unchanged to the receiver request.
					request.IsAsyncDelivery = isAsyncCall;

					// Only the DeliverMessage call is guarded; its exception message becomes an
					// error report for all recipients.
					try
					{
						deliverMessageResponse = client.DeliverMessage(request);
					}
					catch (Exception e)
					{
						AddErrorsToDeliveryReportList(operationResultList, targetRecipients, e.Message);
						return operationResultList;
					}

					// The acknowledgement returned by the receiver is converted and recorded as
					// success.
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
