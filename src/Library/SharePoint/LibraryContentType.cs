/*
 * Pairs a content type's name with its ContentTypeId as plain fields.
 */
using Microsoft.SharePoint.Client;


namespace TestSyncLibrary.Library.SharePoint
{
    public class LibraryContentType
    {
        public string ContentTypeName;
        public ContentTypeId Id;
    }
}
