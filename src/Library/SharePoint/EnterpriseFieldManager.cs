/*
 * Builds on EntityManager and turns an array of texts into Project Server lookup entries, each
 * with a fresh Guid and a rising sort index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using Microsoft.ProjectServer.Client;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Library.SharePoint
{
    public class EnterpriseFieldManager : EntityManager
    {
        public EnterpriseFieldManager(string siteUrl, SharePointCredentials credentials, ExportDto exportDto)
            : base(siteUrl, credentials, exportDto) { }

        private List<LookupEntryCreationInformation> CreateLookupEntryCreationInformations(string[] texts)
        {
            int sortIndex = 100;
            return texts.Select(v => new LookupEntryCreationInformation()
            {
                Id = Guid.NewGuid(),
                Value = new LookupEntryValue()
                {
                    TextValue = v
                },
                SortIndex = 100 + sortIndex++ * 10
            }).ToList();
        }
    }
}
