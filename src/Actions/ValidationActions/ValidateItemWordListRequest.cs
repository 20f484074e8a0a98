/*
 * Request payload listing integer ids and string property and relation ids, together with delete
 * and modify option strings and a keep-export-id switch that is stored as text.
 */
using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ValidationActions
{
    public class ValidateItemWordListRequest : AbstractRequest
    {
        public List<int> Ids { get; set; }
        public List<string> PropertyIds { get; set; }
        public List<string> RelationIds { get; set; }

        public string keepExportId = "false";
        /// <summary>
        /// Any text other than "false", in any letter case, reads as true: "FALSE" gives false and
        /// "yes" gives true. Setting the property writes back only "false" or "true".
        /// </summary>
        public bool KeepExportId { get { return keepExportId.ToLower() != "false" ? true : false; } set { keepExportId = !value ? "false" : "true"; } }
        public string DeleteOption { get; set; }
        public string ModifyOption { get; set; }
    }
}
