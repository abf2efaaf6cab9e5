/*
 * Sends contract change content to the ContractExecutionDocumentDispatcherAgent and then checks
 * the stores. The procurement contract PC-1 and its contract detail 1 take the changes, and the
 * unchanged content is then forwarded as a ContractDocument envelope to the node store
 * MarketplaceNode1. The content may be inline XML or an archive key. A contract missing from the
 * store fails the send, and nothing is forwarded.
 */
using System.Linq;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.Entities.Communications;
using NextWay.Entities.Marketplace.Tendering;
using NextWay.Services.Communication.Contracts;
using NextWay.Services.Community.Contracts.Tendering;
using Xunit;

namespace Fenlalio.Communication.Library.ContractDispatcherAgent.Tests
{
    public class ContractExecutionDocumentTests : AgentTest
    {
        /// <summary>
        /// Reads the stored file anew on each use; Single throws unless exactly one detail has id
        /// 1.
        /// </summary>
        private static ContractDetailDataContract StoredDetail => ContractDetailDataContract.Repository.GetAll().Single(detail => detail.Id == 1);

        /// <summary>
        /// Both the inline and the archived content must lead to this state. The execution
        /// documents are exactly 102 and 103, in that order. Responsible 11 and history item 21 are
        /// deleted, and the new responsible is tied to detail 1.
        /// </summary>
        private static void AssertContractChanged()
        {
            Assert.Equal(new long[] { 102, 103 }, ProcurementContract.Repository.GetByUniqueIdentifier("PC-1").ContractExecutionDocumentIds);
            var detail = StoredDetail;
            Assert.Equal(("Marta Gil", "2001"), (detail.ExpenditureApproverName, detail.ExpenditureApproverDocumentNumber));
            Assert.Equal(new long[] { 11 }, detail.ResponsiblesForPaymentAuthorization.DeletedEntities.Items);
            Assert.Equal(("Pedro Leon", 1L), detail.ResponsiblesForPaymentAuthorization.NewEntities.Items.Select(item => (item.Name, item.ContractDetailResponsiblesForPaymentAuthorizationId)).Single());
            Assert.Equal(new long[] { 21 }, detail.AssignationHistory.Items.DeletedEntities.Items);
            Assert.Equal("Approver", detail.AssignationHistory.Items.NewEntities.Items.Single().Position);
        }

        [Fact]
        public void Agent_updates_the_contract_then_forwards_the_item_as_a_contract_document()
        {
            var content = Content("contract-changes.xml");

            AssertDelivered(Send(new ContractExecutionDocumentDispatcherAgent(), "ContractExecutionDocument", content, AddressFieldNameEnum.CompanyCode, "C2"), AcknowledgeTypeEnum.Delivery);

            AssertContractChanged();
            // The content's supervisor flag is false; with the flag removed, the name comes out as
            // Not applied instead.
            Assert.Equal("Luis Mora", StoredDetail.SupervisorName);
            var envelope = Assert.Single(new EntityRepository<Envelope>("MarketplaceNode1").GetAll());
            Assert.Equal(("ContractDocument", content), (envelope.ContentClassName, envelope.ContentData));
        }

        [Fact]
        public void Agent_reads_archived_content_by_its_key()
        {
            AssertDelivered(Send(new ContractExecutionDocumentDispatcherAgent(), "ContractExecutionDocument", Content("archived-contract-changes.txt"), AddressFieldNameEnum.CompanyCode, "C2"), AcknowledgeTypeEnum.Delivery);

            AssertContractChanged();
        }

        [Fact]
        public void Agent_replaces_the_supervisor_when_its_change_flag_is_absent()
        {
            // With the element gone, the flag deserializes as null rather than false.
            var content = Content("contract-changes.xml").Replace("<SupervisorWasChanged>false</SupervisorWasChanged>", "");

            AssertDelivered(Send(new ContractExecutionDocumentDispatcherAgent(), "ContractExecutionDocument", content, AddressFieldNameEnum.CompanyCode, "C2"), AcknowledgeTypeEnum.Delivery);

            Assert.Equal("Not applied", StoredDetail.SupervisorName);
        }

        [Fact]
        public void Agent_reports_an_unknown_contract_and_forwards_nothing()
        {
            var content = Content("contract-changes.xml").Replace("PC-1", "PC-9");

            AssertFailed(Send(new ContractExecutionDocumentDispatcherAgent(), "ContractExecutionDocument", content, AddressFieldNameEnum.CompanyCode, "C2"), "PC-9 not found");

            // A missing store file reads as an empty list.
            Assert.Empty(new EntityRepository<Envelope>("MarketplaceNode1").GetAll());
        }
    }
}
