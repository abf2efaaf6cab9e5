/*
 * Checks how dispatcher agents forward an outbox item to another marketplace node. Each of the
 * four contract agents addresses the recipient by its own field type and must write one envelope
 * to the MarketplaceNode1 repository carrying sender C0, the content and the recipient code. The
 * supplier warranty agent must deliver to a recipient given by both name and code. Two recipients,
 * or a code without marketplace configuration, must fail and leave no envelope.
 */
using System;
using System.Linq;
using Fenlalio.Communication.Library.DispatcherAgent;
using Fenlalio.CommonLibrary.Entities.Communications;
using NextWay.Services.Communication.Contracts;
using Fenlalio.CommonLibrary.Entities;
using Xunit;

namespace Fenlalio.Communication.Library.ContractDispatcherAgent.Tests
{
    public class ForwardingTests : AgentTest
    {
        [Theory]
        [InlineData(typeof(ContractDocumentDispatcherAgent), AddressFieldNameEnum.CompanyCode)]
        [InlineData(typeof(ContractDispatcherAgent), AddressFieldNameEnum.CompanyCode)]
        [InlineData(typeof(ContractInvoiceDispatcherAgent), AddressFieldNameEnum.SoaRecipientSpecificCode)]
        [InlineData(typeof(ContractExecutionPlanDispatcherAgent), AddressFieldNameEnum.SoaRecipientSpecificCode)]
        public void Agent_delivers_the_item_to_the_recipients_node(Type agentType, AddressFieldNameEnum field)
        {
            // Activator builds the agent from the theory's type, and the cast lets one Send helper
            // drive every agent type.
            var reports = Send((DispatcherAgentBase)Activator.CreateInstance(agentType), "Document", "<Document/>", field, "C2");

            AssertDelivered(reports, AcknowledgeTypeEnum.Delivery);
            var envelope = Assert.Single(new EntityRepository<Envelope>("MarketplaceNode1").GetAll());
            // The forwarded recipient must keep exactly one address field, holding the code C2.
            Assert.Equal(("C0", "Document", "<Document/>", "C2"), (envelope.SenderCompanyCode, envelope.ContentClassName, envelope.ContentData, envelope.Recipients.Single().Fields.Single().Value));
        }

        [Fact]
        public void Supplier_warranty_agent_finds_the_node_by_the_recipients_code_and_not_its_name()
        {
            var item = new OutboxItem { CompanyCode = "C0", ContentClassName = "SupplierWarranty", ContentData = "<Document/>", AcknowledgeType = AcknowledgeTypeEnum.Delivery };
            // The recipient carries both a company name and the code C2; the test expects the node
            // to be found through the code.
            var recipient = new CommunicationAddress { Fields = { new CommunicationAddressField { Name = AddressFieldNameEnum.CompanyName, Value = "Company Two" }, new CommunicationAddressField { Name = AddressFieldNameEnum.SoaRecipientSpecificCode, Value = "C2" } } };

            AssertDelivered(new SupplierWarrantyDispatcherAgent().SendItem(item, new[] { recipient }, false).ToList(), AcknowledgeTypeEnum.Delivery);
            Assert.Single(new EntityRepository<Envelope>("MarketplaceNode1").GetAll());
        }

        [Fact]
        public void Agent_refuses_two_recipients_and_a_company_without_marketplace_configuration()
        {
            var agent = new ContractDocumentDispatcherAgent();

            var twoRecipients = Send(agent, "Document", "<Document/>", AddressFieldNameEnum.CompanyCode, "C1", "C2");
            // A two-recipient send yields one report per recipient, and each must carry the
            // failure message.
            Assert.Equal(2, twoRecipients.Count);
            AssertFailed(twoRecipients, "Only one recipient is allowed.");
            // C9 has no marketplace configuration, so no receiver service can be reached.
            AssertFailed(Send(agent, "Document", "<Document/>", AddressFieldNameEnum.CompanyCode, "C9"), "Only one Receiver service can be reached.");
            // Neither refused send may write an envelope to the node.
            Assert.Empty(new EntityRepository<Envelope>("MarketplaceNode1").GetAll());
        }
    }
}
