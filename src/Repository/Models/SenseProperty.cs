/*
 * Holds a sense property for a sense meta item, with a status. Name, Description and a word list
 * are carried beside it.
 */
using System.Collections.Generic;
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class SenseProperty : Entity 
    {
        private List<SensePropertyWord> sensePropertWords;

        public int SenseMetaItemId { get; set; }

        public string Status { get; set; }



        [IgnoreProperty(true)] 
        public string Name { get; set; }

        [IgnoreProperty(true)]
        public string Description { get; set; }

        /// <summary>
        /// Never null when read, because a null backing field is replaced by a new empty list.
        /// </summary>
        [IgnoreProperty(true)]
        public List<SensePropertyWord> SensePropertWords { get => sensePropertWords ?? (sensePropertWords = new List<SensePropertyWord>()); set => sensePropertWords = value; }
    }
}
