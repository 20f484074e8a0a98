/*
 * Input to Get: the property Id, which must be positive to pass validation, and whether to resolve
 * the category.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.MetaItemRelationPropertyActions
{
    public class WrapperItemMetaitemRelationPropertyRequest:AbstractRequest
    {
        public int Id { get; set; }
        public bool IncludeCategoryName { get; set; }
    }
}
