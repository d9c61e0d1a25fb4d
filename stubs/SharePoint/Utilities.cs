// Stand-in for SharePoint 2010 (Microsoft.SharePoint.Utilities, .Security, .Workflow), which
// cannot run here. The hive ("14") lies in the host's base folder; localized strings come from
// its Resources folder.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        // Each resource file is read once; the hive does not change while the host runs.
        private static readonly ConcurrentDictionary<string, XDocument> resources = new ConcurrentDictionary<string, XDocument>();

        /// <summary>"$Resources:File,Key" (or "$Resources:Key" in the default file) read from File.resx; other text as it is.</summary>
        public static string GetLocalizedString(string source, string defaultResourceFile, uint language)
        {
            Match match = Regex.Match(source ?? string.Empty, @"^\$Resources:(?:([^,]+),)?([^;]+);?$");
            if (!match.Success)
                return source;
            string file = (match.Groups[1].Success ? match.Groups[1].Value : defaultResourceFile) + ".resx";
            XElement data = resources.GetOrAdd(Hive("Resources", file), XDocument.Load).Root.Elements("data")
                .FirstOrDefault(d => (string)d.Attribute("name") == match.Groups[2].Value.Trim());
            return data == null ? source : data.Element("value").Value;
        }

        internal static string Hive(string folder, string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "14", folder, name);
        }
    }
}

namespace Microsoft.SharePoint.Security
{
    public class SharePointPermissionAttribute : Attribute { }
}

namespace Microsoft.SharePoint.Workflow
{
    public class SPWorkflow { }
}
