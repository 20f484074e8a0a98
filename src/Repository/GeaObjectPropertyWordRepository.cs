/*
 * Repository for GeaObjectPropertyWord keyed by int; it adds nothing to what AbstractRepository
 * provides.
 */
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository;

public class GeaObjectPropertyWordRepository : AbstractRepository<GeaObjectPropertyWord, int>
{
    public GeaObjectPropertyWordRepository(IGenericDatabase db) : base(db)
    {
    }
}
