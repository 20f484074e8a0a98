/*
 * Stores one user's preferences as a JSON string.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class UserPreference : Entity 
    {
        public int UserId { get; set; }

        public string PreferenceJson { get; set; }
    }
}
