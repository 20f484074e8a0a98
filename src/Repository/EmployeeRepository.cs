/*
 * Declares the Employees repository with int ids, adding only an IDatabase view of the database to
 * the inherited generic operations.
 */
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    /// <summary>
    /// Employee repository
    /// </summary>
    public class EmployeeRepository : AbstractRepository<Employees, int>
    {
        IDatabase dbCon;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="db"></param>
        public EmployeeRepository(IGenericDatabase db) : base(db)
        {
            dbCon = db as IDatabase;
        }
    }
}
