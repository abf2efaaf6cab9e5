// Stand-in for the NextWay archive: an archived item is a file in the data folder named by its key.
using System.IO;
using Fenlalio.CommonLibrary.Entities;

namespace NextWay.Archive.Client
{
    public class ClientArchive
    {
        public byte[] RetrieveNIEData(string key)
        {
            return File.ReadAllBytes(EntityRepository.DataFile(key));
        }
    }
}
