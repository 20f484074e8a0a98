/*
 * Binds ShapeWord records to the inherited generic repository, passing the database to the base
 * constructor without adding any queries.
 */
using Dapper;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    public class ShapeWordRepository : AbstractRepository<ShapeWord, int>
    {
        public ShapeWordRepository(IGenericDatabase db) : base(db)
        {
        }
    }
}
