namespace ImportActions
{
    /// <summary>
    /// One meta item of an import package (Perspective.MetaItems); the import model reads no member of it yet.
    /// </summary>
    public class MetaItem
    {
    }
}
