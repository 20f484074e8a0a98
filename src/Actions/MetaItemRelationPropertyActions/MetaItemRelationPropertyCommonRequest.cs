/*
 * Fields shared by the post and put requests for a relation property: texts, value type, mandatory
 * flag, defaults and category.
 */
using System;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;

namespace TestSyncLibrary.Actions.MetaItemRelationPropertyActions
{
    public class MetaItemRelationPropertyCommonRequest : AbstractRequest
    {
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// Nullable, so a request can leave the value meta item unset.
        /// </summary>
        public int? ValueMetaItemId { get; set; }
        public string ValueType { get; set; }
        public MetaItemPropertyValueType PropertyValueType { get; set; }
        public bool IsMandatory { get; set; }
        public string DefaultWordValue { get; set; }
        /// <summary>
        /// A single string; the action in this namespace fills the DTO field of this name with the
        /// raw stored ObjectItemId string.
        /// </summary>
        public string DefaultObjectItemIds { get; set; }
        public int? CategoryId { get; set; }
    }
}
