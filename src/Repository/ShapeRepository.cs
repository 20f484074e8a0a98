/*
 * Binds Shape records to the inherited generic repository, passing the database to the base
 * constructor unchanged.
 */
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    public class ShapeRepository : AbstractRepository<Shape, int>
    {
        public ShapeRepository(IGenericDatabase db) : base(db)
        {
        }
    }
}
