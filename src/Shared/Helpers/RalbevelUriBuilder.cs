/*
 * Builds dashboard URLs for a workbook id on the server read from the registry settings. Path and
 * query are both put in the URL fragment, after '#'. The query carries the access token given to
 * the constructor, plus independent=1.
 */
namespace BellaTro.Ribbon.Shared.Helpers
{
    using System;
    using System.Collections.Specialized;
    using ExtensionMethods;
    using Functions.Settings;

    internal class RalbevelUriBuilder
    {
        private readonly string _accessToken;
        private readonly string _baseUrl;

        /// <summary>
        /// The server address is read once, here, so later changes to the setting do not reach an
        /// existing instance.
        /// </summary>
        public RalbevelUriBuilder(string accessToken)
        {
            using (var settings = new RibbonRegistrySettings())
            {
                this._baseUrl = settings.GetServer();
            }

            this._accessToken = accessToken;
        }

        public string ForWorkbookId(string workbookId)
        {
            return this.CreateDashboardWorkbookUri(workbookId, @"");
        }

        /// <summary>
        /// Differs from ForWorkbookId only by a trailing slash after the id.
        /// </summary>
        public string ReferencesForWorkbookId(string workbookId)
        {
            return this.CreateDashboardWorkbookUri(workbookId, @"/");
        }

        public string RisksForWorkbookId(string workbookId)
        {
            return this.CreateDashboardWorkbookUri(workbookId, @"/risks");
        }

        public string VisualizeForWorkbookId(string workbookId)
        {
            return this.CreateDashboardWorkbookUri(workbookId, @"/visualize");
        }

        /// <summary>
        /// Example: id "abc" with "/risks" gives the fragment "/dashboard/workbooks/abc/risks?"
        /// followed by the accessToken and independent parameters, appended after '#' to the server
        /// URL. The query text comes from the ToString(true) extension.
        /// </summary>
        private string CreateDashboardWorkbookUri(string workbookId, string additionalPathPart)
        {
            var path = String.Format(@"/dashboard/workbooks/{0}{1}", workbookId, additionalPathPart);
            var queryParams = new NameValueCollection
            {
                { @"accessToken",  this._accessToken } ,
                // Do not continue previous session
                { @"independent", "1" }
            }.ToString(true);

            return new UriBuilder(this._baseUrl)
            {
                Fragment = String.Format(@"{0}?{1}", path, queryParams)
            }.ToString();
        }
    }
}
