/*
 * Reads a user's preference rows by user id, inlining the id in the SQL and running it through the
 * inherited GetWordData helper rather than dbCon.
 */
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Interfaces;
using TestSyncLibrary.Repository.Models;
using System.Text;

namespace TestSyncLibrary.Repository
{
    public class UserPreferenceRepository : AbstractRepository<UserPreference, int>
    {
        private IDatabase? dbCon;
        public UserPreferenceRepository(IGenericDatabase db) : base(db)
        {
            dbCon = db as IDatabase;
        }

        public IEnumerable<UserPreference?>? GetByUserId(int userId)
        {
            // Returns every row for the user, with no status filter or ordering, unlike the
            // status-filtered queries in other repositories.
            var query = new StringBuilder("SELECT * FROM UserPreference WHERE UserId = " + userId.ToString());
            return _db
                     .GetWordData<UserPreference?>(query.ToString());
        }
    }
}
