/*
 * Gives PerspectiveRelationWord the inherited repository operations and keeps the same database as
 * an IDatabase in dbCon, which is null when it does not implement that interface.
 */
using Dapper;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.DapperExtensions.Interfaces;
namespace TestSyncLibrary.Repository
{
    public class PerspectiveRelationWordRepository : AbstractRepository<PerspectiveRelationWord, int>
    {
        private IDatabase dbCon;
        public PerspectiveRelationWordRepository(IGenericDatabase db) : base(db)
        {
            this.dbCon = db as IDatabase;
        }
    }
}
