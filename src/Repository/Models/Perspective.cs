/*
 * Holds one perspective with an optional self-enterprise id, style and status. Fields lists Id and
 * those three stored properties.
 */
using System.Collections.Generic;
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class Perspective : Entity
    {
        private List<PerspectiveWord> words;
        private List<int> enterprises;

        public static List<string> Fields = new List<string> { "Id", "SelfEnterpriseId", "Status", "Style" };
 
        public static string PrimaryKeyAlias = "PerspectiveID";

        public static string TableName = "Perspective";
 
        public int? SelfEnterpriseId { get; set; }
        
        public string Style { get; set; }
 
        public string Status { get; set; }

        [IgnoreProperty(true)]
        public List<PerspectiveWord> Words { get => words ?? (words = new List<PerspectiveWord>()); set => words = value; }

        /// <summary>
        /// Words and Enterprises are both created empty on first read and recreated after being set
        /// to null. Enterprises holds plain ids, not loaded objects.
        /// </summary>
        [IgnoreProperty(true)]
        public List<int> Enterprises { get => enterprises ?? (enterprises = new List<int>()); set => enterprises = value; }
    }
}
