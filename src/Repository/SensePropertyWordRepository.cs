/*
 * Serves SensePropertyWord records through the inherited repository alone; the constructor only
 * stores the database cast to IDatabase, null when the cast fails.
 */
using Dapper;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    public class SensePropertyWordRepository : AbstractRepository<SensePropertyWord, int>
    {
        private IDatabase? dbCon;
        public SensePropertyWordRepository(IGenericDatabase db) : base(db)
        {
            dbCon = db as IDatabase;
        }
    }
}
