/*
 * Attaches one word to a sense property for a given purpose, with a status. Fields names Id and
 * all four stored properties.
 */
using System.Collections.Generic;
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class SensePropertyWord : Entity
    {
        [IgnoreProperty(true)]
        public static List<string> Fields = new List<string> { "Id", "SensePropertyId", "WordId", "WordPurpose", "Status" };

        public static string PrimaryKeyAlias = "SensePropertyWordID";

        public static string TableName = "SensePropertyWord";

        private Word word;

        public int SensePropertyId { get; set; }
        
        public int WordId { get; set; }
        
        public int WordPurpose { get; set; }
        
        public string Status { get; set; }

        /// <summary>
        /// Unlike the other word models, Word is never null when read: a missing value is replaced
        /// by a new, empty Word on first access.
        /// </summary>
        [IgnoreProperty(true)]
        public Word Word { get => word ?? (word = new Word()); set => word = value; }
    }
}
