// Stand-in for the NextWay community services' common contracts.
namespace NextWay.Services.Community.Contracts.Common
{
    public class QueryResponseMessage<T>
    {
        public T QueryResult { get; set; }
    }
}
