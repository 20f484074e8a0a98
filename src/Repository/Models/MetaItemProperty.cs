/*
 * Describes one property of a meta item: its position, value type, optional value meta item,
 * mandatory flag, status and optional category. Fields lists Id followed by exactly the stored
 * properties below, in declaration order.
 */
using System;
using System.Collections.Generic;
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class MetaItemProperty : Entity
    {
        private List<MetaItemPropertyWord> words;

        public static List<string> Fields = new List<string> { "Id", "Sequence", "ValueMetaItemId", "ValueType", "MetaItemId", "IsMandatory", "Status", "CategoryId" };

        public static string PrimaryKeyAlias = "MetaItemPropertyID";

        public static string TableName = "MetaItemProperty";

        public int Sequence { get; set; }

        public int? ValueMetaItemId { get; set; }

        public int ValueType { get; set; }

        public int MetaItemId { get; set; }

        public bool IsMandatory { get; set; }

        public string Status { get; set; }

        public int? CategoryId { get; set; }

        /// <summary>
        /// CategoryMetaItemId, CategoryName and CategorySequence are not in Fields, unlike
        /// CategoryId. They carry category details next to the row.
        /// </summary>
        [IgnoreProperty(true)]
        public int? CategoryMetaItemId { get; set; }

        [IgnoreProperty(true)]
        public string CategoryName { get; set; }

        [IgnoreProperty(true)]
        public int CategorySequence { get; set; }

        /// <summary>
        /// Created empty on first read and recreated after being set to null, so it is never null
        /// when read.
        /// </summary>
        [IgnoreProperty(true)]
        public List<MetaItemPropertyWord> Words { get => words ?? (words = new List<MetaItemPropertyWord>()); set => words = value; }
    }
}
