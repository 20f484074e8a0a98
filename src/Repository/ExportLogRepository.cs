/*
 * Repository for ExportLog rows keyed by int that also keeps the database as an IDatabase, which
 * is null when it is not one.
 */
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    public class ExportLogRepository : AbstractRepository<ExportLog, int>
    {
        private IDatabase dbCon;


        public ExportLogRepository(IGenericDatabase db)
            : base(db)
        {
            dbCon = db as IDatabase;
        }
    }
}
