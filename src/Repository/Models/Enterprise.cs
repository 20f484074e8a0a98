/*
 * An enterprise model with Style and Status, static column metadata, and collections of words and
 * perspectives. The Words and PerspectiveIds getters create an empty list when none is set, even
 * after null is assigned, so callers can add to them without a null check.
 */
using System.Collections.Generic;
using TestSyncLibrary.DapperExtensions.Mappers;
namespace TestSyncLibrary.Repository.Models
{
    public class Enterprise : Entity
    {
        public static List<string> Fields = new List<string>() { "Id", "Style", "Status" };
        public static string PrimaryKeyAlias = "EnterpriseID";
        public static string TableName = "Enterprise";
        private List<EnterpriseWord> words;
        private List<int> perspectiveIds;
        public string Status { get; set; }
        public string Style { get; set; }
        [IgnoreProperty]
        public List<EnterpriseWord> Words
        {
            get
            {
                if (words == null) { words = new List<EnterpriseWord>(); }
                return words;
            }
            set { words = value; }
        }
        [IgnoreProperty]
        public List<int> PerspectiveIds
        {
            get
            {
                if (perspectiveIds == null) { perspectiveIds = new List<int>(); }
                return perspectiveIds;
            }
            set { perspectiveIds = value; }
        }
        [IgnoreProperty]
        public int PerspectiveId { get; set; }
        /// <summary>
        /// A public field rather than a property, given a new empty list per instance. It becomes
        /// null only if null is assigned to it.
        /// </summary>
        public List<Perspective> Perspectives = new List<Perspective>();
    }
}
