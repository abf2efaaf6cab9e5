/*
 * Checks that the financial-settings agent, sent a fixture document for recipient code C2, writes
 * the fiduciary entity fields onto contract PC-1 and acknowledges with a processing result. String
 * edits to the same fixture cover an empty attachment id, an unknown contract and a missing NIT
 * element. The failing cases must leave the contract's fiduciary code unset.
 */
using System.Collections.Generic;
using Fenlalio.CommonLibrary.Entities.Communications;
using NextWay.Entities.Marketplace.Tendering;
using Xunit;

namespace Fenlalio.Communication.Library.ContractDispatcherAgent.Tests
{
    public class FinancialSettingsTests : AgentTest
    {
        /// <summary>
        /// Every test uses a fresh agent, content class FinancialSettings and the single recipient
        /// code C2, so only the content varies.
        /// </summary>
        private static List<DeliveryReport> Send(string content)
        {
            return Send(new FinancialSettingsDispatcherAgent(), "FinancialSettings", content, AddressFieldNameEnum.SoaRecipientSpecificCode, "C2");
        }

        [Fact]
        public void Agent_saves_the_fiduciary_settings_on_the_contract()
        {
            AssertDelivered(Send(Content("financial-settings.xml")), AcknowledgeTypeEnum.ProcessingResult);

            var contract = ProcurementContract.Repository.GetByUniqueIdentifier("PC-1");
            Assert.Equal(("F1", "000-123", "900100200", 7L), (contract.FiduciaryEntityCode, contract.FiduciaryEntityAccountNumber, contract.FiduciaryEntityNIT, contract.FiduciaryEntityAttachmentId));
        }

        [Fact]
        public void Agent_stores_no_attachment_for_an_empty_attachment_id()
        {
            // Blanking the element text 7 leaves an empty attachment element; the message must
            // still succeed and the id is stored as null.
            AssertDelivered(Send(Content("financial-settings.xml").Replace(">7<", "><")), AcknowledgeTypeEnum.ProcessingResult);

            Assert.Null(ProcurementContract.Repository.GetByUniqueIdentifier("PC-1").FiduciaryEntityAttachmentId);
            Assert.Equal("F1", ProcurementContract.Repository.GetByUniqueIdentifier("PC-1").FiduciaryEntityCode);
        }

        [Theory]
        [InlineData("PC-1<", "PC-9<", "PC-9 not found")]
        [InlineData("<FiduciaryEntityNIT>900100200</FiduciaryEntityNIT>", "", "NullReferenceException")]
        public void Agent_reports_an_unknown_contract_or_a_missing_field(string part, string replacement, string message)
        {
            // PC-9 matches no contract, and dropping the NIT element surfaces as a
            // NullReferenceException in the failure text.
            AssertFailed(Send(Content("financial-settings.xml").Replace(part, replacement)), message);

            Assert.Null(ProcurementContract.Repository.GetByUniqueIdentifier("PC-1").FiduciaryEntityCode);
        }
    }
}
