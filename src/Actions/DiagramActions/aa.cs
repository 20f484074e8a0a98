namespace TestSyncLibrary.Actions.DiagramActions
{
    /// <summary>
    /// A diagram type paired with its nodes, serialized as {"diagramType": ..., "nodes": [...]},
    /// the shape of the stored diagram JSON (see diagram).
    /// </summary>
    public class aa<K, V>
    {
        public aa(K diagramType, V nodes)
        {
            this.diagramType = diagramType;
            this.nodes = nodes;
        }

        public K diagramType { get; set; }
        public V nodes { get; set; }
    }
}
