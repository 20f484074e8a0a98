/*
 * Request and response shapes for the import handlers, with plain properties for an import folder,
 * upload identifiers and streams, mapping names, ids and JSON, and field separators. Requests
 * derive from AbstractRequest and responses from AbstractResponse, so they share what those bases
 * carry. That includes the Culture that ImportSPColumnsAction reads from requests declaring no
 * such property.
 */
using TestSyncLibrary.Actions.CommonActions;
using System.Collections.Generic;

namespace TestSyncLibrary.Actions.ImportActions
{
    public class GetImportMappingRequest : AbstractRequest
    {
        public int MappingId { get; set; }
    }

    public class GetImportedFilesRequest : AbstractRequest
    {
        public string ImportPath { get; set; }
    }

    public class UploadFileRequest : AbstractRequest
    {
        public string UID { get; set; }
        public System.IO.Stream RequestStream { get; set; }
    }

    public class DeleteFileRequest : AbstractRequest
    {
        public string UID { get; set; }
        public string FileName { get; set; }
    }

    public class GetCombinedViewsRequest : AbstractRequest { }

    public class CreateImportMappingRequest : AbstractRequest
    {
        public string Name { get; set; }
        public int CombinedViewId { get; set; }
        public string MappingJson { get; set; }
    }

    public class ImportMappingJsonRequest : AbstractRequest
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string MappingJson { get; set; }
    }

    public class ImportMappingDeleteRequest : AbstractRequest
    {
        public int Id { get; set; }
    }

    public class ImportRequest : AbstractRequest
    {
        public char FieldSeperator { get; set; }
        public string UID { get; set; }
        public string ImportFileList { get; set; }
    }



    public class ImportStatusRequest : AbstractRequest
    {
        public string UID { get; set; }
        public List<string> FileNames { get; set; }
    }

    /// <summary>
    /// ImportPath must name an existing folder; otherwise GetSPColumnImportedFile returns only the
    /// invalid-request message.
    /// </summary>
    public class GetSPColumnImportedFileRequest : AbstractRequest
    {
        public string ImportPath { get; set; }
    }

    /// <summary>
    /// Has no fields of its own; GetSPColumnMapping reads only the inherited Culture.
    /// </summary>
    public class GetSPColumnMappingColumnRequest : AbstractRequest { }

    /// <summary>
    /// Post requires both fields to be non-empty, and Name must not match an existing mapping.
    /// </summary>
    public class CreateSpImportMappingRequest : AbstractRequest
    {
        public string Name { get; set; }
        public string MappingJson { get; set; }
    }
    /// <summary>
    /// Put checks only that Id is positive and exists; Name and MappingJson are stored as given.
    /// </summary>
    public class UpdateMappingJsonRequest : AbstractRequest
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string MappingJson { get; set; }
    }

    /// <summary>
    /// Delete keeps the row and marks its status as deleted.
    /// </summary>
    public class DeleteImportMappingRequest : AbstractRequest
    {
        public int Id { get; set; }
    }
    public class ImportSpColumnRequest : AbstractRequest
    {
        public char FieldSeperator { get; set; }
        public string UID { get; set; }
        public string ImportFileList { get; set; }
    }

    public class UploadFileInChunksRequest : AbstractRequest
    {
        public string UID { get; set; }
        public System.IO.Stream RequestStream { get; set; }
        public string FileName { get; set; }
        public string ChunkRecord { get; set; }
    }

    public class ImportTaskRequest : AbstractRequest
    {
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public string Style { get; set; }
        public string ChildItems { get; set; }
        public string ItemProperties { get; set; }
        public string Json { get; set; }
    }

    public class ImportFile
    {
        public string FileName { get; set; }
        public List<string> ColumnHeaders { get; set; }
    }

    public class CombinedViewWithMapping
    {
        public int CombinedViewId { get; set; }
        public string CombinedViewName { get; set; }
        public string CombinedViewJson { get; set; }
        public List<string> MappingName { get; set; }
    }

    public class DeleteFileReponse : AbstractResponse { }

    public class GetImportMappingResponse : AbstractResponse
    {
        public string ImportMapping { get; set; }
    }

    /// <summary>
    /// Id carries the created or updated mapping id and stays 0 when creation or validation fails.
    /// The handlers set StatusCode to "200", "400", "404" or "500".
    /// </summary>
    public class ImportMappingCRUDResponse : AbstractResponse
    {
        public int Id { get; set; }
    }
}
