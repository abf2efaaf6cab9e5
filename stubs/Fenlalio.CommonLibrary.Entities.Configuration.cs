// Stand-in for the Fenlalio common library's node configuration: the marketplace nodes and their Receiver service endpoints.

namespace Fenlalio.CommonLibrary.Entities.Configuration
{
    public class NodeConfigurationGenerated
    {
        public static readonly EntityRepository<NodeConfiguration> Repository = new EntityRepository<NodeConfiguration>();

        public string NodePrefix { get; set; }
        public string NodeUniqueId { get; set; }
        public string ReceiverServiceEndpointName { get; set; }
    }

    public class NodeConfiguration : NodeConfigurationGenerated
    {
    }
}
