/*
 * Repository for export log files, adding a query that lists the rows whose Status lacks the
 * fragment `":4,`.
 */
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    public class ExportLogFilesRepository : AbstractRepository<ExportLogFiles, int>
    {
        private IDatabase dbCon;

        public ExportLogFilesRepository(IGenericDatabase db)
            : base(db)
        {
            dbCon = db as IDatabase;
        }

        public IEnumerable<ExportLogFiles> GetExportLogFiles()
        {
            // string.Format with no arguments returns the text unchanged, so the query binds no
            // parameters.
            string query = string.Format("select * from ExportLogFiles where Status not like '%\":4,%' ");
            return _db.GetWordData<ExportLogFiles>(query);
        }
    }
}
