/*
 * Base for the dispatcher agent tests. Its constructor rebuilds the TestData folder from the files
 * in Data, so each test starts on the same store. Send hands one outbox item to an agent the way
 * the host would and returns the delivery reports, which AssertDelivered or AssertFailed then
 * check. Parallel runs are turned off because every test deletes and refills that one folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fenlalio.Communication.Library.DispatcherAgent;
using Fenlalio.CommonLibrary.Entities.Communications;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fenlalio.Communication.Library.ContractDispatcherAgent.Tests
{
    // Each test starts on a fresh copy of the sample store.
    public abstract class AgentTest
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test. Deleting first
        /// drops files that the previous test wrote, such as stored envelopes. Only files directly
        /// in Data are copied, not its subfolders.
        /// </summary>
        protected AgentTest()
        {
            var store = Path.Combine(AppContext.BaseDirectory, "TestData");
            if (Directory.Exists(store))
                Directory.Delete(store, true);
            Directory.CreateDirectory(store);
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Data")))
                File.Copy(file, Path.Combine(store, Path.GetFileName(file)));
        }

        protected static string Content(string name)
        {
            return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "content", name));
        }

        // Sends like the host: one item with Delivery acknowledgement, each recipient given as a single field.
        protected static List<DeliveryReport> Send(DispatcherAgentBase agent, string contentClassName, string contentData, AddressFieldNameEnum field, params string[] recipients)
        {
            var item = new OutboxItem { CompanyCode = "C0", ContentClassName = contentClassName, ContentData = contentData, AcknowledgeType = AcknowledgeTypeEnum.Delivery };
            var addresses = recipients.Select(value => new CommunicationAddress { Fields = { new CommunicationAddressField { Name = field, Value = value } } });
            return agent.SendItem(item, addresses.ToList(), false).ToList();
        }

        protected static void AssertDelivered(List<DeliveryReport> reports, AcknowledgeTypeEnum acknowledgeType)
        {
            var report = Assert.Single(reports);
            Assert.True(report.Success, report.Message);
            Assert.Equal(acknowledgeType, report.AcknowledgeType);
        }

        /// <summary>
        /// With no reports, both checks pass.
        /// </summary>
        protected static void AssertFailed(List<DeliveryReport> reports, string message)
        {
            Assert.All(reports, report => Assert.False(report.Success));
            Assert.All(reports, report => Assert.Contains(message, report.Message));
        }
    }
}
