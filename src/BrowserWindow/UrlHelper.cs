/*
 * Builds the web dashboard URL for one workbook and section. The server base is read from registry
 * settings once, in the constructor. The route, workbook id and query string all go into the URL
 * fragment.
 */
using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using NLog;
using BellaTro.Ribbon.Common;
using BellaTro.Ribbon.ExtensionMethods;
using BellaTro.Ribbon.Settings;

namespace BellaTro.Ribbon.BrowserWindow
{
    internal class UrlHelper
    {
        private static readonly Logger MyLogger = LogManager.GetCurrentClassLogger();

        private readonly string _baseUrl;
        private readonly string _function;

        public UrlHelper(RalbevelAppSection ralbevelAppSection)
        {
            // The section's Description, for example Risks gives "risks".
            _function = ralbevelAppSection.GetEnumDescription();
            using (var settings = new RibbonRegistrySettings())
            {
                _baseUrl = settings.GetServer();
            }
        }

        public string GetUrl(string workbookId, string accessToken)
        {
            var queryParams = new NameValueCollection
            {
                {"accessToken", accessToken},
                {"independent", "1"},
                {"fullscreen", "true"}
            }.ToString(true);
            // For example, id "42" with Formulas gives the fragment
            // "/dashboard/workbooks/42/formulas?accessToken=…&independent=1&fullscreen=true".
            var url = new UriBuilder(_baseUrl) { Fragment = "/dashboard/workbooks/" + workbookId + "/" + _function + "?" + queryParams }.ToString();

            //  Log a smaller part of the URL
            MyLogger.Trace("GetUrl: " + Regex.Replace(Regex.Replace(url, "accessToken=[^&]*", "accessToken=***"), "(^.{100}).*(.{40}$)", "$1...$2"));

            // The returned URL keeps the real token. Only the logged copy masks it, and shortens
            // it to its first 100 and last 40 characters when it has 140 or more.
            return url;
        }
    }
}
