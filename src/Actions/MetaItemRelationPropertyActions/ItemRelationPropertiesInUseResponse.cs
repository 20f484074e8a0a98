/*
 * Response that pairs a list of column descriptions, each holding a name and an isKey flag, with
 * the data as one string.
 */
using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.MetaItemRelationPropertyActions
{
    public class ItemRelationPropertiesInUseResponse : AbstractResponse
    {
        public List<ItemObjectColumn> Columns { get; set; }

        public string Data { get; set; }
    }

    public class ItemObjectColumn
    {
        public string Name { get; set; }
        public bool isKey { get; set; }
    }
}
