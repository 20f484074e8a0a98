/*
 * Request and response types for actions on item metaitem relation properties: requests derive
 * from AbstractRequest, and responses derive from AbstractResponse and return one
 * ItemMetaitemRelationPropertyDto, a list of them, or only an Id.
 */
using System;
using System.Collections.Generic;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ItemMetaitemRelationPropertyActions
{
    #region Request

    /// <summary>
    /// Holds the same two fields as ItemMetaitemRelationPropertyListRequest, so only the type tells
    /// the two apart.
    /// </summary>
    public class ItemMetaitemRelationPropertyRequest : AbstractRequest
    {
        public int Id { get; set; }
        public bool IncludeCategoryName { get; set; }

    }


    public class ItemMetaitemRelationPropertyListRequest : AbstractRequest
    {
        public int Id { get; set; }
        public bool IncludeCategoryName { get; set; }
    }

    /// <summary>
    /// Post adds ItemMetaitemRelationId to the shared fields, while Put adds Id instead; neither
    /// redeclares any shared field.
    /// </summary>
    public class ItemMetaitemRelationPropertyPostRequest : ItemMetaitemRelationPropertyCommonRequest
    {
        public int ItemMetaitemRelationId { get; set; }
    }

    public class ItemMetaitemRelationPropertyPutRequest : ItemMetaitemRelationPropertyCommonRequest
    {
        public int Id { get; set; }
    }

    public class ItemMetaitemRelationPropertyDeleteRequest : AbstractRequest
    {
        public int Id { get; set; }
    }
    #endregion

    #region CommonRequest

    /// <summary>
    /// Base for the post and put requests, so a field added here reaches both.
    /// </summary>
    public class ItemMetaitemRelationPropertyCommonRequest : AbstractRequest
    {
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// Nullable, like CategoryId, so it can be left unset; the non-nullable fields default to
        /// zero, false or the enum's zero value.
        /// </summary>
        public int? ValueMetaItemId { get; set; }
        public string ValueType { get; set; }
        public TestSyncLibrary.Common.Enums.MetaItemPropertyValueType PropertyValueType { get; set; }
        public bool IsMandatory { get; set; }
        public string DefaultWordValue { get; set; }       
        public string DefaultObjectItemIds { get; set; }
        public int? CategoryId { get; set; }
        public string ValueWord { get; set; }
    }


    /// <summary>
    /// Carries MetaItemId in addition to the Id and flag that the single-item request has.
    /// </summary>
    public class ItemMetaitemRelationPropertyByMIDRequest : AbstractRequest
    {
        public int Id { get; set; }
        public int MetaItemId { get; set; }
        public bool IncludeCategoryName { get; set; }
    }
    #endregion

    #region Response

    public class ItemMetaitemRelationPropertyResponse : AbstractResponse
    {
        public ItemMetaitemRelationPropertyDto ItemMetaitemRelationProperty { get; set; }
    }




    public class ItemMetaitemRelationPropertyListResponse : AbstractResponse
    {
        public List<ItemMetaitemRelationPropertyDto> ItemMetaitemRelationProperties { get; set; }
    }

        /// <summary>
        /// Post, put and delete responses each return only an Id.
        /// </summary>
        public class ItemMetaitemRelationProeprtyCRUDResponse : AbstractResponse
    {
        public int Id { get; set; }
    }

    public class ItemMetaitemRelationPropertyPutResponse : AbstractResponse
    {
        public int Id { get; set; }
    }


    public class ItemMetaitemRelationProeprtyDeleteResponse : AbstractResponse
    {
        public int Id { get; set; }
    }

    #endregion
}
