// Stand-in for SharePoint 2010 (Microsoft.SharePoint.Administration), which cannot run here: one
// web application that creates site collections and keeps the outbound SMTP server's name.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPWebService
    {
        private static readonly SPWebService contentService = new SPWebService();

        private SPWebService() { WebApplications = new SPWebApplicationCollection { new SPWebApplication() }; }

        public static SPWebService ContentService { get { return contentService; } }
        public SPWebApplicationCollection WebApplications { get; private set; }
    }

    public class SPWebApplicationCollection : List<SPWebApplication> { }

    public class SPWebApplication
    {
        internal SPWebApplication() { Sites = new SPSiteCollection(); }

        public SPSiteCollection Sites { get; private set; }
        /// <summary>Null while no outbound SMTP server is set.</summary>
        public SPOutboundMailServiceInstance OutboundMailServiceInstance { get; private set; }

        public void UpdateMailSettings(string outgoingMailServer, string senderAddress, string replyToAddress, int codePage)
        {
            OutboundMailServiceInstance = string.IsNullOrEmpty(outgoingMailServer) ? null
                : new SPOutboundMailServiceInstance { Server = new SPServer { Address = outgoingMailServer } };
        }
    }

    public class SPOutboundMailServiceInstance
    {
        public SPServer Server { get; internal set; }
    }

    public class SPServer
    {
        public string Address { get; internal set; }
    }

    public class SPSiteCollection
    {
        /// <summary>A new site collection whose root web has the title and language; the owner becomes a site user.</summary>
        public SPSite Add(string siteUrl, string title, string description, uint nLCID, string webTemplate,
            string ownerLogin, string ownerName, string ownerEmail)
        {
            SiteData data = new SiteData { Url = siteUrl, Title = title, Language = nLCID };
            data.Users.Add(ownerLogin, ownerEmail, ownerName, null);
            SiteData.All[data.Id] = data;
            return new SPSite(data.Id);
        }
    }
}
