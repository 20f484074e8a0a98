using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.DapperExtensions.Interfaces;


namespace TestSyncLibrary.Repository
{
    /// <summary>
    /// Repository for Migration rows, using only the base class operations.
    /// </summary>
    public class MigrationRepository : AbstractRepository<Migration, int>
    {
        public MigrationRepository(IGenericDatabase db) : base(db)
        {

        }
    }
}
