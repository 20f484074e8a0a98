using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.DapperExtensions.Interfaces;

namespace TestSyncLibrary.Repository
{
    /// <summary>
    /// Repository for MigrationDetails, using only the base class operations.
    /// </summary>
    public class MigrationDetailsRepository : AbstractRepository<MigrationDetails, int>
    {
        public MigrationDetailsRepository(IGenericDatabase db) : base(db)
        {

        }
    }
}
