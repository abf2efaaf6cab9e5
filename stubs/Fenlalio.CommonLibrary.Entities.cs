// Stand-in for the Fenlalio common library's entities and their store: each kind of record is kept
// in one XML file in the data folder that the host's appSetting DataFolder names.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Fenlalio.CommonLibrary.Entities
{
    public class EntityList<T> : List<T>
    {
    }

    public static class EntityRepository
    {
        public static string DataFile(string name)
        {
            return Path.Combine(AppContext.BaseDirectory, ConfigurationManager.AppSettings["DataFolder"], name);
        }
    }

    public class EntityRepository<T>
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(List<T>));
        private readonly string path;

        public EntityRepository() : this(typeof(T).Name)
        {
        }

        public EntityRepository(string name)
        {
            path = EntityRepository.DataFile(name + ".xml");
        }

        public List<T> GetAll()
        {
            if (!File.Exists(path))
                return new List<T>();
            using (var stream = File.OpenRead(path))
                return (List<T>)Serializer.Deserialize(stream);
        }

        public void SaveAll(IEnumerable<T> entities)
        {
            using (var stream = File.Create(path))
                Serializer.Serialize(stream, entities.ToList());
        }

        // Replaces the stored entity that isSame picks by the given one, or adds it.
        public void Save(T entity, Func<T, bool> isSame)
        {
            SaveAll(GetAll().Where(stored => !isSame(stored)).Append(entity));
        }
    }
}
