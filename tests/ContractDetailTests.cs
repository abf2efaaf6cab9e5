/*
 * Sends contract detail content to the ContractDispatcherAgent. Full content creates the detail of
 * PC-2. Content that names a contract which already has a detail, names an unknown contract, or
 * names no contract at all is reported as failed.
 */
using Fenlalio.CommonLibrary.Entities.Communications;
using NextWay.Services.Community.Contracts.Tendering;
using Xunit;

namespace Fenlalio.Communication.Library.ContractDispatcherAgent.Tests
{
    public class ContractDetailTests : AgentTest
    {
        private const string ContentClassName = "CreateContractDetailFromProcurementContract";

        [Fact]
        public void Contract_agent_creates_the_contract_detail_of_a_procurement_contract()
        {
            var reports = Send(new ContractDispatcherAgent(), ContentClassName, Content("contract-detail.xml"), AddressFieldNameEnum.CompanyCode, "C2");

            AssertDelivered(reports, AcknowledgeTypeEnum.Delivery);
            // The message info may be null here, because the stub Tendering client does not read
            // it.
            var detail = new TenderingServiceClient().GetContractDetailByProcurementContractUniqueIdentifier(new GetContractDetailByProcurementContractUniqueIdentifierRequestMessage(null) { ProcurementContractUniqueIdentifier = "PC-2" }).QueryResult;
            // The sample store holds one detail with id 1, so the new one gets 1 + 1 = 2.
            Assert.Equal(2, detail.Id);
        }

        [Theory]
        [InlineData("<procurementContractUniqueIdentifier>PC-1</procurementContractUniqueIdentifier>", "has a contract detail already")]
        [InlineData("<procurementContractUniqueIdentifier>PC-9</procurementContractUniqueIdentifier>", "Contract not found")]
        [InlineData("<questionnaireHash>q1</questionnaireHash>", "Data is missing")]
        public void Contract_agent_reports_why_no_contract_detail_was_created(string dataFields, string message)
        {
            AssertFailed(Send(new ContractDispatcherAgent(), ContentClassName, "<DataFields>" + dataFields + "</DataFields>", AddressFieldNameEnum.CompanyCode, "C2"), message);
            // The sample's own detail is still the only one, so a failed send stored nothing.
            Assert.Single(ContractDetailDataContract.Repository.GetAll());
        }
    }
}
