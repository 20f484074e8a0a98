/*
 * Looks up Image rows by exact name through the base class's GetData, leaving out rows whose
 * Status matches the shared pattern.
 */
using Dapper;
using System.Collections.Generic;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository;

public class ImageRepository : AbstractRepository<Image, int>
{
    public ImageRepository(IGenericDatabase db) : base(db)
    {
    }

    /// <summary>
    /// Several images can share a name, so a sequence is returned, and it is empty when none match.
    /// </summary>
    public IEnumerable<Image> GetImageByName(string ImageName)
    {
        var query = string.Format("select * from Image where Name = {0}Name and Status not like '%\":4,%' ", ParameterPrefix);
        var queryParams = new DynamicParameters();
        queryParams.Add("@Name", ImageName);
        return _db.GetData<Image>(query, queryParams);

    }
}
