// Stand-in for the Fenlalio common library's service data contracts.
using System.Collections.Generic;
using Fenlalio.CommonLibrary.Collections;

namespace Fenlalio.CommonLibrary.SOA
{
    public class RequestMessageInfo
    {
        public string ApplicationName { get; set; }
        public string UserCode { get; set; }
        public string CompanyCode { get; set; }
    }

    public class CustomListDataContract<T>
    {
        public CustomList<T> Items { get; set; } = new CustomList<T>();

        public int Count => Items.Count;

        public void Add(T item)
        {
            Items.Add(item);
        }
    }

    public class StringListDataRecord : List<string>
    {
        public StringListDataRecord(List<string> values) : base(values)
        {
        }
    }
}
