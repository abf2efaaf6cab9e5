/*
 * Builds one outbox item and its recipients from the command-line arguments, loads a dispatcher
 * agent by type name, sends the item through it and prints one line per returned report.
 */
using System;
using System.IO;
using System.Linq;
using Fenlalio.Communication.Library.ContractDispatcherAgent;
using Fenlalio.Communication.Library.DispatcherAgent;
using Fenlalio.CommonLibrary.Entities.Communications;

namespace Example
{
    // Does the communication host's part: loads the agent named on the command line, hands it one outbox item
    // and its recipients, and prints the delivery reports.
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The arguments are the agent, the company code, the content class, the content file
            // and at least one recipient; exit code 2 marks a usage error.
            if (args.Length < 5)
            {
                Console.Error.WriteLine("usage: Example AGENT SENDER_COMPANY_CODE CONTENT_CLASS_NAME CONTENT_FILE RECIPIENT...");
                Console.Error.WriteLine("  RECIPIENT: Field=Value[,Field=Value...], Field one of " + string.Join(", ", Enum.GetNames<AddressFieldNameEnum>()));
                return 2;
            }
            // The name is resolved only in ContractDocumentDispatcherAgent's assembly and
            // namespace; GetType throws when no such type exists, and the cast below throws if the
            // type is not a DispatcherAgentBase.
            var agentType = typeof(ContractDocumentDispatcherAgent).Assembly.GetType(typeof(ContractDocumentDispatcherAgent).Namespace + "." + args[0], true);
            var agent = (DispatcherAgentBase)Activator.CreateInstance(agentType);
            var item = new OutboxItem
            {
                CompanyCode = args[1],
                ContentClassName = args[2],
                ContentData = File.ReadAllText(args[3]),
                AcknowledgeType = AcknowledgeTypeEnum.Delivery
            };
            var recipients = args.Skip(4).Select(ParseRecipient).ToList();

            foreach (var report in agent.SendItem(item, recipients, false))
            {
                var recipient = string.Join(",", report.Recipient.Fields.Select(field => field.Name + "=" + field.Value));
                Console.WriteLine(report.Success ? recipient + ": delivered (" + report.AcknowledgeType + ")" : recipient + ": failed: " + report.Message);
            }
            return 0;
        }

        private static CommunicationAddress ParseRecipient(string text)
        {
            var address = new CommunicationAddress();
            // A split limit of 2 keeps later '=' signs in the value, so "Name=a=b" yields value
            // "a=b"; a field with no '=' makes pair[1] throw.
            foreach (var pair in text.Split(',').Select(field => field.Split('=', 2)))
                address.Fields.Add(new CommunicationAddressField { Name = Enum.Parse<AddressFieldNameEnum>(pair[0]), Value = pair[1] });
            return address;
        }
    }
}
