/*
 * Builds or extends a site collection's navigation term set from a list of term names and page
 * links. Create loads the default site collection term store and looks for the term set by name in
 * the site collection group, creating it if it is absent. It then resolves that term set as
 * navigation for the web and adds a friendly-URL navigation term for each name not already there.
 * Every load is sent through the shared clientContext with ExecuteQuery before its collection is
 * read. Exceptions are logged and not rethrown.
 */
using Microsoft.SharePoint.Client.Publishing.Navigation;
using Microsoft.SharePoint.Client.Taxonomy;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Library.SharePoint
{

    /// <summary>
    /// Class for managing taxonimies and terms
    /// </summary>
    public class TermManager : EntityManager
    {

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="credentials"></param>
        public TermManager(string siteUrl, SharePointCredentials credentials, ExportDto exportDto)
      : base(siteUrl, credentials, exportDto)
        {
        }
        #endregion

        #region Public APIs
        /// <summary>
        /// termNames and termLinks are paired by index, so termLinks needs at least as many entries
        /// as termNames; a name that already exists ignores its link. For example, name "Home" with
        /// link "start" on site "hr" gives /sites/hr/SitePages/start.aspx.
        /// </summary>
        public void Create(string groupName, List<string> termNames, List<string> termLinks, string language, string site)
        {
            try
            {
                Logger.Info($"GroupName: {groupName} | Language: {language} | TermLinks: {termLinks.Count.ToString()} | Site: {site}");
                // Only "en" (any case, surrounding spaces ignored) selects 1033, the English LCID;
                // any other value, including an empty string, selects 1043.
                int lcid = string.Compare(language.ToLower().Trim(), "en", true) == 0 ? 1033 : 1043;

                TaxonomySession session = TaxonomySession.GetTaxonomySession(clientContext);
                clientContext.Load(session);
                clientContext.ExecuteQuery();

                TermStore store = session.GetDefaultSiteCollectionTermStore();
                if (store != null)
                {
                    // Passing true lets GetSiteCollectionGroup create the site collection group
                    // when it does not exist yet.
                    TermGroup termGroup = store.GetSiteCollectionGroup(clientContext.Site, true);

                    clientContext.Load(termGroup.TermSets);
                    clientContext.ExecuteQuery();

                    //first we check does termset already exists terms
                    TermSet tSet = null;
                    for (int i = 0; i < termGroup.TermSets.Count; i++)
                    {
                        if (termGroup.TermSets[i].Name == groupName)
                        {
                            tSet = termGroup.TermSets[i];
                            break;
                        }
                    }

                    //if it doesnt exists we create that termset
                    if (tSet == null)
                    {
                        tSet = termGroup.CreateTermSet(groupName, Guid.NewGuid(), lcid);
                        store.CommitAll();
                        clientContext.ExecuteQuery();
                    }

                    NavigationTermSet nTSet = NavigationTermSet.GetAsResolvedByWeb(clientContext, tSet, clientContext.Web, "GlobalNavigationTaxonomyProvider");
                    nTSet.IsNavigationTermSet = true;
                    clientContext.Load(nTSet.Terms);
                    clientContext.ExecuteQuery();


                    for (int i = 0; i < termNames.Count; i++)
                    {
                        bool isAdd = false;
                        // The match is an exact, case-sensitive comparison of TaxonomyName against
                        // the terms loaded above.
                        for (int j = 0; j < nTSet.Terms.Count; j++)
                        {
                            if (nTSet.Terms[j].TaxonomyName == termNames[i])
                            {
                                isAdd = true;
                                break;
                            }
                        }

                        if (!isAdd)
                        {
                            NavigationTerm navTerms = nTSet.CreateTerm(termNames[i], Microsoft.SharePoint.Client.Publishing.Navigation.NavigationLinkType.FriendlyUrl, Guid.NewGuid());
                            navTerms.SimpleLinkUrl = string.Format("/sites/{0}/SitePages/{1}.aspx", site, termLinks[i]);
                        }
                    }

                    // One CommitAll and ExecuteQuery send all new terms and their links together.
                    store.CommitAll();
                    clientContext.ExecuteQuery();
                }
            }
            catch (Exception ex)
            {
                Logger.Info("GroupName: " + groupName + " | language: " + language);
                Logger.Error(ex);
            }
        }

        #endregion
    }
}
