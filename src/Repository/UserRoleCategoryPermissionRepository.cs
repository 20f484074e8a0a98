/*
 * Reads the category permission rows of an item, optionally narrowed to one category. Both queries
 * bind their ids as Dapper parameters and leave out rows whose Status matches the exclusion
 * pattern.
 */
using Dapper;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Interfaces;
using TestSyncLibrary.Repository.Models;
using System.Data;
using System.Text;

namespace TestSyncLibrary.Repository
{
    public class UserRoleCategoryPermissionRepository : AbstractRepository<UserRoleCategoryPermission, int>
    {
        public UserRoleCategoryPermissionRepository(IGenericDatabase db) : base(db)
        {
        }


        public IEnumerable<UserRoleCategoryPermission?>? GetCategoriesbyItemId(int itemId)
        {
            var query = new StringBuilder("SELECT * FROM UserRoleCategoryPermission ");
            // ParameterPrefix turns Id into the provider's parameter marker, and Dapper binds it
            // from the anonymous object below by matching the name.
            query.Append(string.Format(" WHERE ItemId = {0}Id and Status not like '%\":4,%' ",ParameterPrefix));

            DynamicParameters parameters = new DynamicParameters();
           
            parameters.AddDynamicParams(new {Id = itemId} );

            return  _db.GetData<UserRoleCategoryPermission>(query.ToString(), parameters);
                    
        }
        public IEnumerable<UserRoleCategoryPermission?>? GetCategoriesbyItemIdAndCategoryId(int itemId,int categoryId)
        {
            var query = new StringBuilder("SELECT * FROM UserRoleCategoryPermission ");
            // The {0} placeholder appears twice, so both names get the prefix; the names must
            // match the property names added below, including the lower-case categoryId.
            query.Append(string.Format(" WHERE ItemId = {0}Id and CategoryId={0}categoryId and Status not like '%\":4,%' ", ParameterPrefix));

            DynamicParameters parameters = new DynamicParameters();

            parameters.AddDynamicParams(new { Id = itemId });
            parameters.AddDynamicParams(new { categoryId = categoryId });
            return _db.GetData<UserRoleCategoryPermission>(query.ToString(), parameters);

        }
    }
}
