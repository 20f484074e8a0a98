/*
 * Update request: the common property fields plus the Id to update.
 */
namespace TestSyncLibrary.Actions.MetaItemRelationPropertyActions
{
    public class MetaItemRelationPropertyPutRequest : MetaItemRelationPropertyCommonRequest
    {
        public int Id { get; set; }
    }
}
