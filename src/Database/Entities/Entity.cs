/*
 * Generic active-record base that gives each SQLite-mapped type static queries and instance writes
 * over the one connection from DatabaseManager.Connection. Find, List, Dictionary and Count all
 * read through Table(), and Save chooses Insert or Update from the Id.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace ProMISe.Database.Entities
{
    public class Entity<T> where T : IEntity, new()
    {
        protected static SQLiteConnection Connection
        {
            get { return DatabaseManager.Connection; }
        }

        [PrimaryKey]
        [AutoIncrement]
        [Column("id")]
        public int Id { get; set; }

        public static T Find(int id)
        {
            // FirstOrDefault yields default(T), which is null for classes, when no row has the id.
            return Table().FirstOrDefault(e => e.Id == id);
        }

        public static List<T> List()
        {
            return Table().ToList();
        }

        public static Dictionary<int, T> Dictionary()
        {
            return Table().ToDictionary(entity => entity.Id);
        }

        public static int Count()
        {
            return Table().Count();
        }

        public static TableQuery<T> Table()
        {
            return Connection.Table<T>();
        }

        public bool Insert()
        {
            // sqlite-net returns the number of rows written, so a nonzero count is reported as
            // success.
            return Connection.Insert(this) != 0;
        }

        public bool Update()
        {
            return Connection.Update(this) != 0;
        }

        public bool Save()
        {
            // An Id of 0 means the row is unsaved, because the auto-increment key is assigned
            // during insert.
            if (Id.Equals(0))
            {
                return Insert();
            }
            return Update();
        }

        public bool Delete()
        {
            return Connection.Delete(this) != 0;
        }
    }
}
