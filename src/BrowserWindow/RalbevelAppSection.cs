/*
 * Web app sections; each Description is the route segment UrlHelper puts in the URL.
 */
using System.ComponentModel;

namespace BellaTro.Ribbon.BrowserWindow
{
    public enum RalbevelAppSection
    {
        [Description("visualize")]
        Visualize = 0,

        [Description("risks")]
        Risks = 1,

        [Description("formulas")]
        Formulas = 2,

        [Description("vba")]
        Vba = 3,
    }
}
