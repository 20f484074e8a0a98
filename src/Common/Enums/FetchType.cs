namespace TestSyncLibrary.Common.Enums
{
    /// <summary>
    /// Used to reflect fetch type when retrieving ItemView and MetaitemView.
    /// </summary>
    public enum FetchType
    {
        /// <summary>
        /// Values start at 1, so a default FetchType of 0 matches no member.
        /// </summary>
        Child = 1,
        Link = 2,
        Parent = 3,
        MetaItem = 4
    }
}
