// Stand-in for the NextWay Companies service: answers the marketplace configurations stored for the
// requested company codes on the requested portal.
using System.Linq;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.Services.Contracts.Implementation;
using Fenlalio.CommonLibrary.SOA;
using NextWay.Services.Community.Contracts.Common;

namespace NextWay.Services.Community.Contracts.Companies
{
    public class CompanyGetMarketplaceConfigurationByPortalQueryResultSetDataContract
    {
        public string CompanyCode { get; set; }
        public string PortalCode { get; set; }
        public string MarketplaceConfigurationCode { get; set; }
    }

    public class CompanyGetMarketplaceConfigurationByPortalRequestMessage : RequestMessage
    {
        public CompanyGetMarketplaceConfigurationByPortalRequestMessage(RequestMessageInfo messageInfo) : base(messageInfo)
        {
        }

        public StringListDataRecord CompanyCodes { get; set; }
        public string PortalCode { get; set; }
    }

    public class CompaniesServiceClient : ServiceClientBase
    {
        public QueryResponseMessage<CustomListDataContract<CompanyGetMarketplaceConfigurationByPortalQueryResultSetDataContract>> CompanyGetMarketplaceConfigurationByPortal(CompanyGetMarketplaceConfigurationByPortalRequestMessage request)
        {
            var configurations = new CustomListDataContract<CompanyGetMarketplaceConfigurationByPortalQueryResultSetDataContract>();
            configurations.Items.AddRange(new EntityRepository<CompanyGetMarketplaceConfigurationByPortalQueryResultSetDataContract>("MarketplaceConfiguration").GetAll()
                .Where(stored => stored.PortalCode == request.PortalCode && request.CompanyCodes.Contains(stored.CompanyCode)));
            return new QueryResponseMessage<CustomListDataContract<CompanyGetMarketplaceConfigurationByPortalQueryResultSetDataContract>> { QueryResult = configurations };
        }
    }
}
