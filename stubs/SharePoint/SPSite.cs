// Stand-in for SharePoint 2010 (Microsoft.SharePoint), which cannot run here: site collections
// with one root web, users, groups, permissions and security kept in memory, with only the
// members that the project and its hosts call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;

namespace Microsoft.SharePoint
{
    /// <summary>What one site collection and its root web hold.</summary>
    internal class SiteData
    {
        internal static readonly Dictionary<Guid, SiteData> All = new Dictionary<Guid, SiteData>();
        internal Guid Id = Guid.NewGuid(), WebId = Guid.NewGuid();
        internal string Url, Title;
        internal uint Language;
        internal SPUser System = new SPUser("SHAREPOINT\\system", null, "System Account");
        internal SPUserCollection Users = new SPUserCollection();
        internal List<SPGroup> Groups = new List<SPGroup>();
        internal List<SPList> Lists = new List<SPList>();
        // Site columns start with the built-in Title field of the Item content type.
        internal SPFieldCollection Fields = new SPFieldCollection
        {
            new SPFieldText(null, "Title") { Id = new Guid("fa564e0f-0c70-4ab9-b863-0177e6ddd247"), TypeAsString = "Text" }
        };
        internal List<SPContentType> ContentTypes = new List<SPContentType>();
        internal SPRoleAssignmentCollection RoleAssignments = new SPRoleAssignmentCollection();
        internal SPGroup OwnerGroup;
    }

    public class SPSite : IDisposable
    {
        internal SiteData data;
        internal SPUser user;

        /// <summary>Opens the site collection acting as the system account.</summary>
        public SPSite(Guid id) : this(id, null) { }

        public SPSite(Guid id, SPUserToken userToken)
        {
            data = SiteData.All[id];
            // A null token gives the system account, so SPSite(Guid) acts as the system account in
            // this stub. SharePoint opens it as the user of the current request.
            user = userToken == null ? data.System : userToken.user;
        }

        public Guid ID { get { return data.Id; } }
        public SPUser SystemAccount { get { return data.System; } }
        public bool CatchAccessDeniedException { get; set; }
        public SPWeb RootWeb { get { return new SPWeb(this); } }

        public SPWeb OpenWeb() { return new SPWeb(this); }

        public SPWeb OpenWeb(Guid webId)
        {
            if (webId != data.WebId)
                throw new FileNotFoundException("No web with the ID " + webId);
            return new SPWeb(this);
        }

        public void Dispose() { }
    }

    public class SPWeb : IDisposable
    {
        internal SiteData data;

        internal SPWeb(SPSite site) { Site = site; data = site.data; }

        public SPSite Site { get; private set; }
        public Guid ID { get { return data.WebId; } }
        public string Title { get { return data.Title; } }
        public string Url { get { return data.Url; } }
        /// <summary>"/" for the root site collection, else its path without the final "/".</summary>
        public string ServerRelativeUrl { get { return "/" + new Uri(data.Url).AbsolutePath.Trim('/'); } }
        public uint Language { get { return data.Language; } }
        public SPUser CurrentUser { get { return Site.user; } }
        public SPUserCollection SiteUsers { get { return data.Users; } }
        public SPGroupCollection SiteGroups { get { return new SPGroupCollection(Site, data.Groups); } }
        /// <summary>The groups that have a role on this web.</summary>
        public SPGroupCollection Groups
        {
            get { return new SPGroupCollection(Site, data.RoleAssignments.Select(a => a.Member).OfType<SPGroup>()); }
        }
        public SPGroup AssociatedOwnerGroup
        {
            get { return data.OwnerGroup == null ? null : data.OwnerGroup.In(Site); }
            set { data.OwnerGroup = value; }
        }
        public SPRoleAssignmentCollection RoleAssignments { get { return data.RoleAssignments; } }
        public SPRoleDefinitionCollection RoleDefinitions { get { return new SPRoleDefinitionCollection(); } }
        public SPFieldCollection Fields { get { return data.Fields; } }
        public SPListCollection Lists { get { return new SPListCollection(this); } }
        public SPFeatureCollection Features { get { return new SPFeatureCollection(this); } }

        public void Dispose() { }
    }

    /// <summary>The site and web of the current request; the host keeps the web in HttpContext.Items.</summary>
    public class SPContext
    {
        public static SPContext Current
        {
            get
            {
                SPWeb web = HttpContext.Current == null ? null : HttpContext.Current.Items["HttpHandlerSPWeb"] as SPWeb;
                return web == null ? null : new SPContext { Web = web };
            }
        }

        public SPWeb Web { get; private set; }
        public SPSite Site { get { return Web.Site; } }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>
        /// The delegate runs directly, still as the same user. SharePoint runs it under the
        /// application pool identity.
        /// </summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            secureCode();
        }
    }

    public class SPPrincipal
    {
        private static int lastId;

        internal SPPrincipal(string name) { ID = ++lastId; Name = name; }

        public int ID { get; private set; }
        public string Name { get; private set; }
    }

    public class SPUser : SPPrincipal
    {
        internal SPUser(string loginName, string email, string name) : base(name)
        {
            LoginName = loginName;
            Email = email;
        }

        public string LoginName { get; private set; }
        public string Email { get; private set; }
        public SPUserToken UserToken { get { return new SPUserToken { user = this }; } }
    }

    public class SPUserToken
    {
        internal SPUser user;

        public bool CompareUser(SPUserToken userTokenCheck)
        {
            return userTokenCheck != null && userTokenCheck.user == user;
        }
    }

    public class SPUserCollection : List<SPUser>
    {
        public SPUser this[string loginName] { get { return this.First(u => u.LoginName == loginName); } }

        public void Add(string loginName, string email, string name, string notes)
        {
            Add(new SPUser(loginName, email, name));
        }
    }

    /// <summary>A group as seen through one site, which acts as one user.</summary>
    public class SPGroup : SPPrincipal
    {
        private SPSite site;

        internal SPGroup(string name) : base(name) { Users = new SPUserCollection(); }

        public SPUserCollection Users { get; private set; }
        public bool ContainsCurrentUser { get { return site != null && Users.Contains(site.user); } }

        public void AddUser(SPUser user) { Users.Add(user); }

        internal SPGroup In(SPSite site)
        {
            SPGroup group = (SPGroup)MemberwiseClone();
            group.site = site;
            return group;
        }
    }

    public class SPGroupCollection : List<SPGroup>
    {
        private SPSite site;
        private List<SPGroup> store;

        internal SPGroupCollection(SPSite site, IEnumerable<SPGroup> groups) : base(groups.Select(g => g.In(site)))
        {
            this.site = site;
            store = groups as List<SPGroup>;
        }

        public SPGroup this[string name] { get { return this.First(g => g.Name == name); } }

        public SPGroup GetByID(int id)
        {
            SPGroup group = Find(g => g.ID == id);
            if (group == null)
                throw new SPException("Group cannot be found.");
            return group;
        }

        public void Add(string name, SPPrincipal owner, SPUser defaultUser, string description)
        {
            SPGroup group = new SPGroup(name);
            if (defaultUser != null)
                group.AddUser(defaultUser);
            store.Add(group);
            Add(group.In(site));
        }
    }

    public enum SPRoleType { None, Guest, Reader, Contributor, WebDesigner, Administrator, Editor }

    public class SPRoleDefinition
    {
        public SPRoleType Type { get; internal set; }
        public string Name { get { return Type.ToString(); } }
    }

    public class SPRoleDefinitionCollection
    {
        public SPRoleDefinition GetByType(SPRoleType roleType) { return new SPRoleDefinition { Type = roleType }; }
    }

    public class SPRoleDefinitionBindingCollection : List<SPRoleDefinition>
    {
        public void RemoveAll() { Clear(); }
    }

    public class SPRoleAssignment
    {
        public SPRoleAssignment(SPPrincipal principal)
        {
            if (principal == null)
                throw new ArgumentNullException("principal");
            Member = principal;
            RoleDefinitionBindings = new SPRoleDefinitionBindingCollection();
        }

        public SPPrincipal Member { get; private set; }
        public SPRoleDefinitionBindingCollection RoleDefinitionBindings { get; private set; }

        /// <summary>
        /// Does nothing: role assignments are already live in memory once they are added to a
        /// collection.
        /// </summary>
        public void Update() { }
    }

    /// <summary>Role assignments of a web or an item; an item's start inherited and empty.</summary>
    public class SPRoleAssignmentCollection : List<SPRoleAssignment>
    {
        internal bool unique;
    }

    public class SPException : Exception
    {
        public SPException(string message) : base(message) { }
    }
}
