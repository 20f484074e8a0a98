/*
 * Holds a style's optional image id, shape id, color and border color, read from JSON.
 */
namespace TestSyncLibrary.Actions.DiagramActions
{
    public class ItemStyle
    {
        public int? ImageId { get; set; }

        public int? ShapeId { get; set; }

        public string? Color { get; set; }

        public string? BorderColor { get; set; }
    }
}
