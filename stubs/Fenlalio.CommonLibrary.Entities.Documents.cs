// Stand-in for the Fenlalio common library's document entity.
namespace Fenlalio.CommonLibrary.Entities.Documents
{
    public class Document
    {
        public long Id { get; set; }
    }
}
