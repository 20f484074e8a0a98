namespace TestSyncLibrary.Common.Enums
{
    /// <summary>
    /// Word perpose enum
    /// </summary>
    public enum WordPurpose
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// Name
        /// </summary>
        Name = 1,

        /// <summary>
        /// Description
        /// </summary>
        Description = 2,

        /// <summary>
        /// DisplayName
        /// </summary>
        DisplayName = 3,

        /// <summary>
        /// PropertyDefaultValue
        /// </summary>
        PropertyDefaultValue = 4,

        /// <summary>
        /// ShortName
        /// </summary>
        ShortName = 5,

        /// <summary>
        /// PropertyType
        /// </summary>
        PropertyType = 6,

        /// <summary>
        /// AdminName, the administrative name of a service item
        /// </summary>
        AdminName = 7,

        /// <summary>
        /// Caption, read when an item has no Name word
        /// </summary>
        Caption = 8,

        /// <summary>
        /// GroupType of a meta item
        /// </summary>
        GroupType = 9,

        /// <summary>
        /// Implementation_term of a meta item property
        /// </summary>
        Implementation_term = 10,

        /// <summary>
        /// Label of an item property, read like its name
        /// </summary>
        Label = 11,

        /// <summary>
        /// The object items of an item meta item relation property: the word that the relation
        /// property actions write as its PropertyDefaultValue
        /// </summary>
        MetaItem_Promote_Object = PropertyDefaultValue,

        /// <summary>
        /// Status text of an item
        /// </summary>
        Status = 13,

        /// <summary>
        /// Title of an item
        /// </summary>
        Title = 14,

        /// <summary>
        /// VirtualName of a meta item
        /// </summary>
        VirtualName = 15,

        /// <summary>
        /// PropertyValue: the value word of a property, stored as purpose 4 (PropertyDefaultValue) as the repositories' SQL reads it
        /// </summary>
        PropertyValue = PropertyDefaultValue,

        /// <summary>
        /// Value: the value word of a property, purpose 4
        /// </summary>
        Value = PropertyDefaultValue,

        /// <summary>
        /// DefaultValue: the default value word of a relation property, purpose 4
        /// </summary>
        DefaultValue = PropertyDefaultValue,

        /// <summary>
        /// ExportId: the export id is that of the current Name word, so this is the Name purpose
        /// </summary>
        ExportId = Name,
    }
}
