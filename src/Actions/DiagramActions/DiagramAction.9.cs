using TestSyncLibrary.Actions.Common;

namespace TestSyncLibrary.Actions.DiagramActions;

public partial class DiagramAction : AbstractAction
{
}
