/*
 * Response holding a list of relation property DTOs for list requests.
 */
using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.MetaItemRelationPropertyActions
{
    public class MetaItemRelationPropertyListResponse : AbstractResponse
    {
        public IList<MetaItemRelationPropertyDto> MetaItemRelationProperties { get; set; }

        public MetaItemRelationPropertyListResponse()
        {
            // The list starts empty, so a response without results still has a non-null
            // collection.
            MetaItemRelationProperties = new List<MetaItemRelationPropertyDto>();
        }
    }
}
