using System.IO;
using System.Reflection;

namespace AjaxSecurity
{
    /// <summary>
    /// Puts the diagnostics page, shipped inside this assembly, where the driver's Diagnostics link
    /// points: <c>&lt;BaseWebPath&gt;/Components/SELLEVAN.AjaxSecurity/index.html</c>.
    /// </summary>
    public static class AppDeployer
    {
        /// <summary>The LogicalName the page has in AjaxSecurity.csproj.</summary>
        private const string PageResource = "AjaxSecurity.Web.index.html";

        /// <summary>Writes the page, replacing the one an older version left.</summary>
        public static void Deploy()
        {
            var folder = Path.Combine(CrestronFileHelperClass.BaseWebPath, "Components", "SELLEVAN.AjaxSecurity");
            Directory.CreateDirectory(folder);
            using (var page = Assembly.GetExecutingAssembly().GetManifestResourceStream(PageResource))
            using (var file = File.Create(Path.Combine(folder, "index.html")))
            {
                page.CopyTo(file);
            }
        }
    }
}
