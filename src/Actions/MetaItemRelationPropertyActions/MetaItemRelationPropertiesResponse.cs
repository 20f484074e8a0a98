/*
 * Response holding a list of relation property DTOs.
 */
using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.MetaItemRelationPropertyActions
{
    public class MetaItemRelationPropertiesResponse : AbstractResponse
    {
        public IList<MetaItemRelationPropertyDto> MetaItemRelationProperties { get; set; }

        public MetaItemRelationPropertiesResponse()
        {
            // The list starts empty, so callers can add to it or iterate it without a null check.
            MetaItemRelationProperties = new List<MetaItemRelationPropertyDto>();
        }
    }

}
