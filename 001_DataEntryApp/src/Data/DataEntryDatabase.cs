using DataEntryApp.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace DataEntryApp.Data
{
    /// <summary>
    /// Each instance holds its own connection, which Dispose closes. T must be one of the tables
    /// created at app start.
    /// </summary>
    public class DataEntryDatabase<T> : IDisposable where T : class, new()
    {
        /// <summary>
        /// The thread lock
        /// </summary>
       static object locker = new object();

        /// <summary>
        /// Gets the database.
        /// </summary>
        /// <value>
        /// The database.
        /// </value>
        SQLite.SQLiteConnection database;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:DataEntryApp.Data.DataEntryDatabase"/> class.
        /// </summary>
        public DataEntryDatabase()
        {

            try
            {
                // The connection comes from the platform's ISQLite implementation.
                database = DependencyService.Get<ISQLite>().GetConnection();
            }

            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Gets the data's items.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<T> GetItems()
        {
            // The lock is static per closed generic type, so it only serialises instances with the
            // same T.
            lock (locker)
            {
                // ToList runs the query inside the lock, so callers get a list rather than a
                // deferred query.
                return (from i in database.Table<T>() select i).ToList();
            }
        }

        /// <summary>
        /// Inserts the item into the database.
        /// </summary>
        /// <returns>The item.</returns>
        /// <param name="item">Item.</param>
        
        public int InsertItem(T item)
        {
            lock (locker)
            {
                // After any failure the insert is tried once more. A second failure reaches the
                // caller.
                try
                {
                    return database.Insert(item);
                }
                catch (Exception)
                {
                }

                return database.Insert(item);
            }
        }


        /// <summary>
        /// Update item in the database.
        /// </summary>
        /// <returns>The item.</returns>
        /// <param name="item">Item.</param>
        public T UpdateItem(T item)
        {
            lock (locker)
            {
                // The row is matched by T's primary key. The item itself is returned, not the row
                // count.
                database.Update(item);
                return item;
            }
        }

        /// <summary>
        /// Deletes the item using Guid.
        /// </summary>
        /// <returns>The item.</returns>
        /// <param name="Guid">Guid.</param>
        public int DeleteItem(Guid Guid)
        {
            lock (locker)
            {
                // Deletes by primary key. For AthleteModel this is AthleteGUID.
                return database.Delete<T>(Guid);
            }

        }

        /// <summary>
        /// Deletes the item using int id
        /// </summary>
        /// <returns>The item by identifier.</returns>
        /// <param name="ID">ID.</param>
        public int DeleteItemById(int ID)
        {
            lock (locker)
            {
                // For types with an int primary key, such as DivisionModel.
                return database.Delete<T>(ID);
            }

        }

        /// <summary>
        /// Deletes all items per combine.
        /// </summary>
        /// <returns>The all per combine.</returns>
        /// <param name="guid">The unique id of the combine</param>
        public List<T> DeleteAllPerCombine(string guid)
        {
            lock (locker)
            {
                return database.Query<T>(
                       "Delete from AthleteModel where CombinesGUID=?", guid).ToList();

            }
        }

        /// <summary>
        /// Gets all items lists are filtered using this method
        /// </summary>
        /// <returns>The data by unkown where condition.</returns>
        /// <param name="condition">Condition.</param>
        /// <param name="combineGuid">Combine unique id</param>
        public List<T> GetDataByUnkownWhereCondition(string condition, string combineGuid)
        {
            lock (locker)
            {
                return database.Query<T>(
                    "Select * from AthleteModel where " + " CombinesGUID = ? and (" + condition + ")", combineGuid).ToList();
            }
        }

        /// <summary>
        /// Deletes all items.
        /// </summary>
        /// <returns>The all.</returns>
        public int DeleteAll()
        {
            lock (locker)
            {
                // Empties T's table and returns the number of rows removed.
                return database.DeleteAll<T>();
            }
        }

        public void Dispose()
        {
            // The instance cannot be used after this.
            database.Dispose();
        }
    }
}
