// Stand-in for SharePoint 2010 (Microsoft.SharePoint), which cannot run here: lists, fields,
// content types and items kept in memory, and the host's part of item events: Update() of a new
// item fires ItemAdding and ItemAdded, Update() of a stored one fires ItemUpdating.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint
{
    public class SPListCollection
    {
        private SPWeb web;

        internal SPListCollection(SPWeb web) { this.web = web; }

        public SPList this[Guid id] { get { return web.data.Lists.First(l => l.ID == id).In(web); } }
        public SPList this[string title] { get { return web.data.Lists.First(l => l.Title == title).In(web); } }
    }

    /// <summary>A list as seen through one web, which acts as one user.</summary>
    public class SPList
    {
        internal List<SPListItem> rows = new List<SPListItem>();
        // Each receiver: event type, class, assembly.
        internal List<string[]> receivers = new List<string[]>();
        internal string url;

        internal SPList(string title, string url)
        {
            ID = Guid.NewGuid();
            Title = title;
            this.url = url;
            Fields = new SPFieldCollection();
            ContentTypes = new SPContentTypeCollection();
        }

        public Guid ID { get; private set; }
        public string Title { get; private set; }
        public SPWeb ParentWeb { get; private set; }
        public SPFieldCollection Fields { get; private set; }
        public SPContentTypeCollection ContentTypes { get; private set; }
        public SPListItemCollection Items { get { return new SPListItemCollection(this); } }

        public SPListItem GetItemById(int id) { return rows.First(r => r.ID == id).In(this); }

        internal SPList In(SPWeb web)
        {
            SPList list = (SPList)MemberwiseClone();
            list.ParentWeb = web;
            return list;
        }

        /// <summary>
        /// Each registered receiver runs synchronously on the calling thread, in registration
        /// order. That includes ItemAdded, which SharePoint runs asynchronously by default.
        /// </summary>
        internal void Fire(string type, SPItemEventProperties properties)
        {
            if (!SPItemEventReceiver.firing)
                return;
            foreach (string[] receiver in receivers.Where(r => r[0] == type))
            {
                SPItemEventReceiver instance = (SPItemEventReceiver)Activator.CreateInstance(Type.GetType(receiver[1] + ", " + receiver[2], true));
                if (type == "ItemAdding")
                    instance.ItemAdding(properties);
                else if (type == "ItemUpdating")
                    instance.ItemUpdating(properties);
                else
                    instance.ItemAdded(properties);
                // Only Cancel is checked. Setting Status to CancelWithError or CancelNoError does
                // not stop the change here, unlike SharePoint 2010, where Status cancels the
                // event.
                if (properties.Cancel)
                    throw new SPException(properties.ErrorMessage);
            }
        }
    }

    public class SPListItemCollection : List<SPListItem>
    {
        private SPList list;

        internal SPListItemCollection(SPList list) : base(list.rows.Select(r => r.In(list))) { this.list = list; }

        public SPListItem this[Guid uniqueId] { get { return this.First(i => i.UniqueId == uniqueId); } }

        /// <summary>A new item; it is stored by Update().</summary>
        public SPListItem Add() { return new SPListItem(list); }
    }

    /// <summary>An item holds its own copy of the values; Update() stores them.</summary>
    public class SPListItem
    {
        private SPListItem row;
        private Dictionary<string, object> values = new Dictionary<string, object>();

        internal SPListItem(SPList list)
        {
            ParentList = list;
            RoleAssignments = new SPRoleAssignmentCollection();
        }

        public SPList ParentList { get; private set; }
        public SPWeb Web { get { return ParentList.ParentWeb; } }
        public int ID { get; private set; }
        public Guid UniqueId { get; private set; }
        public SPRoleAssignmentCollection RoleAssignments { get; private set; }
        public bool HasUniqueRoleAssignments { get { return RoleAssignments.unique; } }

        /// <summary>The content type whose ID is in "ContentTypeId", else the list's first.</summary>
        public SPContentType ContentType
        {
            get
            {
                object id = this["ContentTypeId"];
                return ParentList.ContentTypes.FirstOrDefault(c => id != null && c.Id.ToString() == id.ToString()) ?? ParentList.ContentTypes[0];
            }
        }

        /// <summary>A value by the field's internal name or title.</summary>
        public object this[string fieldName]
        {
            get
            {
                object value;
                values.TryGetValue(Key(fieldName), out value);
                return value;
            }
            set { values[Key(fieldName)] = value; }
        }

        public object this[Guid fieldId]
        {
            get { return this[ParentList.Fields[fieldId].InternalName]; }
            set { this[ParentList.Fields[fieldId].InternalName] = value; }
        }

        public void BreakRoleInheritance(bool copyRoleAssignments)
        {
            RoleAssignments.unique = true;
            if (!copyRoleAssignments)
                RoleAssignments.Clear();
        }

        public void ResetRoleInheritance()
        {
            RoleAssignments.unique = false;
            RoleAssignments.Clear();
        }

        /// <summary>
        /// Updating a stored item fires ItemUpdating with empty AfterProperties. SharePoint fills
        /// them with the changed values, so a receiver that reads them sees null here.
        /// </summary>
        public void Update()
        {
            bool adding = row == null;
            SPItemEventProperties properties = new SPItemEventProperties(this, adding ? null : this);
            if (adding)
            {
                foreach (KeyValuePair<string, object> value in values)
                    properties.AfterProperties[value.Key] = value.Value;
                properties.AfterProperties["ContentType"] = ContentType.Name;
            }
            ParentList.Fire(adding ? "ItemAdding" : "ItemUpdating", properties);
            if (!adding)
            {
                row.values = new Dictionary<string, object>(values);
                return;
            }
            foreach (DictionaryEntry value in properties.AfterProperties)
                if ((string)value.Key != "ContentType")
                    values[(string)value.Key] = value.Value;
            ID = ParentList.rows.Count + 1;
            UniqueId = Guid.NewGuid();
            row = Copy();
            ParentList.rows.Add(row);
            properties.ListItem = this;
            ParentList.Fire("ItemAdded", properties);
        }

        internal SPListItem In(SPList list)
        {
            SPListItem item = Copy();
            item.ParentList = list;
            item.row = this;
            return item;
        }

        private SPListItem Copy()
        {
            SPListItem item = (SPListItem)MemberwiseClone();
            item.values = new Dictionary<string, object>(values);
            return item;
        }

        /// <summary>
        /// A name that matches no field's internal name or title is used as a key as it stands.
        /// Reading it gives null and writing it stores it. SharePoint throws an ArgumentException
        /// for an unknown field name.
        /// </summary>
        private string Key(string fieldName)
        {
            SPField field = ParentList.Fields.FirstOrDefault(f => f.InternalName == fieldName || f.Title == fieldName);
            return field == null ? fieldName : field.InternalName;
        }
    }

    public class SPFieldCollection : List<SPField>
    {
        public SPField this[Guid id]
        {
            get
            {
                SPField field = Find(f => f.Id == id);
                if (field == null)
                    throw new ArgumentException("No field with the ID " + id);
                return field;
            }
        }

        public SPField GetFieldByInternalName(string strName)
        {
            SPField field = Find(f => f.InternalName == strName);
            if (field == null)
                throw new ArgumentException("No field named " + strName);
            return field;
        }
    }

    public class SPField
    {
        public SPField(SPFieldCollection fields, string fieldName)
        {
            InternalName = fieldName;
            Title = fieldName;
            ShowInNewForm = true;
        }

        public SPField(SPFieldCollection fields, string typeName, string displayName) : this(fields, displayName)
        {
            TypeAsString = typeName;
        }

        public Guid Id { get; internal set; }
        public string InternalName { get; private set; }
        public string Title { get; set; }
        public string TypeAsString { get; internal set; }
        public bool Required { get; set; }
        public bool ShowInNewForm { get; set; }
        public virtual string DefaultValue { get; set; }
        /// <summary>Built-in types render through the host's own controls.</summary>
        public virtual BaseFieldControl FieldRenderingControl { get { return null; } }

        public virtual string GetValidatedString(object value)
        {
            return value == null ? string.Empty : value.ToString();
        }

        internal SPField Copy() { return (SPField)MemberwiseClone(); }
    }

    public class SPFieldText : SPField
    {
        public SPFieldText(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { }
        public SPFieldText(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }
    }

    public class SPFieldMultiColumn : SPField
    {
        public SPFieldMultiColumn(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { }
        public SPFieldMultiColumn(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }
    }

    public class SPFieldChoice : SPField
    {
        public SPFieldChoice(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { Choices = new StringCollection(); }

        public StringCollection Choices { get; private set; }
    }

    public class SPFieldValidationException : SPException
    {
        public SPFieldValidationException(string message) : base(message) { }
    }

    /// <summary>Several values in one text: ";#a;#b;#".</summary>
    public class SPFieldMultiColumnValue
    {
        private List<string> values = new List<string>();

        public SPFieldMultiColumnValue() { }

        public SPFieldMultiColumnValue(string fieldValue)
        {
            if (fieldValue == null || fieldValue.Length < 4 || !fieldValue.StartsWith(";#") || !fieldValue.EndsWith(";#"))
                throw new ArgumentException("Not a multi-column value: " + fieldValue);
            values.AddRange(fieldValue.Substring(2, fieldValue.Length - 4).Split(new[] { ";#" }, StringSplitOptions.None));
        }

        public int Count { get { return values.Count; } }
        public string this[int index] { get { return values[index]; } }

        public void Add(string value) { values.Add(value); }

        public override string ToString()
        {
            return values.Count == 0 ? string.Empty : ";#" + string.Join(";#", values) + ";#";
        }
    }

    public struct SPContentTypeId
    {
        private string id;

        public SPContentTypeId(string id) { this.id = id; }

        public bool IsChildOf(SPContentTypeId id) { return this.id.StartsWith(id.id, StringComparison.OrdinalIgnoreCase); }

        public override string ToString() { return id; }
    }

    public class SPContentType
    {
        internal SPContentType(SPContentTypeId id, string name, SPFieldCollection fields)
        {
            Id = id;
            Name = name;
            Fields = fields;
        }

        public SPContentTypeId Id { get; private set; }
        public string Name { get; private set; }
        public SPFieldCollection Fields { get; private set; }
    }

    public class SPContentTypeCollection : List<SPContentType>
    {
        public SPContentType this[string name] { get { return Find(c => c.Name == name); } }
    }

    public enum SPEventReceiverStatus { Continue, CancelNoError, CancelWithError }

    /// <summary>Values of an item event, by internal name; a missing one is null.</summary>
    public class SPItemEventDataCollection : Hashtable { }

    public class SPItemEventProperties
    {
        internal SPItemEventProperties(SPListItem item, SPListItem listItem)
        {
            Web = item.Web;
            ListId = item.ParentList.ID;
            ListItem = listItem;
            AfterProperties = new SPItemEventDataCollection();
        }

        public Guid ListId { get; private set; }
        public SPListItem ListItem { get; internal set; }
        public SPItemEventDataCollection AfterProperties { get; private set; }
        public SPEventReceiverStatus Status { get; set; }
        public string ErrorMessage { get; set; }
        public bool Cancel { get; set; }
        /// <summary>The web, acting as the user who changed the item; the host disposes it.</summary>
        public SPWeb Web { get; private set; }

        /// <summary>A new web, acting as the user who changed the item; the caller disposes it.</summary>
        public SPWeb OpenWeb() { return new SPSite(Web.Site.ID, Web.CurrentUser.UserToken).OpenWeb(); }
    }

    public class SPItemEventReceiver
    {
        [ThreadStatic]
        private static bool disabled;

        internal static bool firing { get { return !disabled; } }

        /// <summary>False suppresses item events on this thread.</summary>
        public bool EventFiringEnabled
        {
            get { return !disabled; }
            set { disabled = !value; }
        }

        public virtual void ItemAdding(SPItemEventProperties properties) { }
        public virtual void ItemUpdating(SPItemEventProperties properties) { }
        public virtual void ItemAdded(SPItemEventProperties properties) { }
    }
}
