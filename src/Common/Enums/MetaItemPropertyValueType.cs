namespace TestSyncLibrary.Common.Enums
{
    /// <summary>
    /// Entity meta item property value type enum class
    /// </summary>
    public enum MetaItemPropertyValueType
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// Date
        /// </summary>
        Date = 1,

        /// <summary>
        /// FreeValue
        /// </summary>
        FreeValue = 2,

        /// <summary>
        /// FreeValueMultiLine
        /// </summary>
        FreeValueMultiLine = 3,

        /// <summary>
        /// Hyperlink
        /// </summary>
        Hyperlink = 4,

        /// <summary>
        /// URL
        /// </summary>
        URL = 5,

        /// <summary>
        /// MultiLineEditor
        /// </summary>
        MultiLineEditor = 6,

        /// <summary>
        /// Boolean
        /// </summary>
        Boolean = 7,

        /// <summary>
        /// Number
        /// </summary>
        Number = 8,

        /// <summary>
        /// Currency
        /// </summary>
        Currency = 9,

        /// <summary>
        /// Time
        /// </summary>
        Time = 10,

        /// <summary>
        /// Object
        /// </summary>
        Object = 11,

        /// <summary>
        /// ObjectMultiSelect
        /// </summary>
        ObjectMultiSelect = 12,

        /// <summary>
        /// Password
        /// </summary>
        Password = 13,

        /// <summary>
        /// DocumentTemplateUrl
        /// </summary>
        DocumentTemplateUrl = 14,

        /// <summary>
        /// Email
        /// </summary>
        Email = 15,

        /// <summary>
        /// User
        /// </summary>
        User = 16,

        /// <summary>
        /// UserMulti
        /// </summary>
        UserMulti = 17,

        /// <summary>
        /// OutcomeChoice
        /// </summary>
        OutcomeChoice = 18,

        /// <summary>
        /// Image
        /// </summary>
        Image = 19,

        /// <summary>
        /// Calculated
        /// </summary>
        Calculated = 20,

        /// <summary>
        /// SharePointColumn
        /// </summary>
        SharePointColumn = 21,

        /// <summary>
        /// DateTime; date formatting applies to it on import
        /// </summary>
        DateTime = 22,

        /// <summary>
        /// String; only its validated value is read
        /// </summary>
        String = 23,

        /// <summary>
        /// TrueFalse
        /// </summary>
        TrueFalse = 24,

        /// <summary>
        /// Yesno, exported as its plain value
        /// </summary>
        Yesno = 25,

        /// <summary>
        /// Data, exported as its plain value
        /// </summary>
        Data = 26,

        /// <summary>
        /// OneLine text of a relation property
        /// </summary>
        OneLine = 27,

        /// <summary>
        /// Many: several object items
        /// </summary>
        Many = 28,

        /// <summary>
        /// Exclusive: one object item
        /// </summary>
        Exclusive = 29,

        /// <summary>
        /// MetaItemObject: one object item of a relation property
        /// </summary>
        MetaItemObject = 30,

        /// <summary>
        /// MetaItemObjectMultiSelect: several object items of a relation property
        /// </summary>
        MetaItemObjectMultiSelect = 31,

        /// <summary>
        /// RelationObjectStrong: several related object items
        /// </summary>
        RelationObjectStrong = 32,

        /// <summary>
        /// RelationObjectWeak: one related object item
        /// </summary>
        RelationObjectWeak = 33
    }
}
