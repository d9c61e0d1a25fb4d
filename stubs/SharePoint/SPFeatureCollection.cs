// Stand-in for SharePoint 2010 (Microsoft.SharePoint), which cannot run here: activating a
// feature reads its Feature.xml and element manifests from the hive and provisions the site
// columns, content types, list instances, content type bindings and list receivers they declare.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Activation here only reads the feature's element manifests and provisions what they declare.
    /// Unlike SharePoint, it runs no feature receivers, and it does not check whether the feature
    /// is already active.
    /// </summary>
    public class SPFeatureCollection
    {
        private static readonly XNamespace sp = "http://schemas.microsoft.com/sharepoint/";
        private SPWeb web;

        internal SPFeatureCollection(SPWeb web) { this.web = web; }

        public void Add(Guid featureId)
        {
            string feature = Directory.GetFiles(SPUtility.Hive("TEMPLATE", "FEATURES"), "Feature.xml", SearchOption.AllDirectories)
                .First(f => new Guid((string)XDocument.Load(f).Root.Attribute("Id")) == featureId);
            foreach (XElement manifest in XDocument.Load(feature).Descendants(sp + "ElementManifest"))
            {
                string location = Path.Combine(Path.GetDirectoryName(feature), (string)manifest.Attribute("Location"));
                foreach (XElement element in XDocument.Load(location).Root.Elements())
                    Provision(element);
            }
        }

        /// <summary>
        /// Only the element kinds named in the cases below are provisioned. Any other element in a
        /// manifest is skipped without an error, where SharePoint would provision it.
        /// </summary>
        private void Provision(XElement element)
        {
            SiteData data = web.data;
            SPList list = element.Attribute("ListUrl") == null ? null : data.Lists.First(l => l.url == (string)element.Attribute("ListUrl"));
            switch (element.Name.LocalName)
            {
                case "Field":
                    SPField field = CreateField((string)element.Attribute("Type"), (string)element.Attribute("Name"));
                    field.Id = new Guid((string)element.Attribute("ID"));
                    field.Title = Text(element, "DisplayName");
                    field.Required = Flag(element, "Required", false);
                    field.ShowInNewForm = Flag(element, "ShowInNewForm", true);
                    if (element.Element(sp + "Default") != null)
                        field.DefaultValue = Localize(element.Element(sp + "Default").Value);
                    if (field is SPFieldChoice)
                        foreach (XElement choice in element.Descendants(sp + "CHOICE"))
                            ((SPFieldChoice)field).Choices.Add(Localize(choice.Value));
                    data.Fields.Add(field);
                    break;
                case "ContentType":
                    SPFieldCollection fields = new SPFieldCollection();
                    foreach (XElement fieldRef in element.Descendants(sp + "FieldRef"))
                    {
                        SPField copy = data.Fields[new Guid((string)fieldRef.Attribute("ID"))].Copy();
                        if (fieldRef.Attribute("DisplayName") != null)
                            copy.Title = Text(fieldRef, "DisplayName");
                        copy.Required = Flag(fieldRef, "Required", copy.Required);
                        fields.Add(copy);
                    }
                    data.ContentTypes.Add(new SPContentType(new SPContentTypeId((string)element.Attribute("ID")), Text(element, "Name"), fields));
                    break;
                case "ListInstance":
                    data.Lists.Add(new SPList(Text(element, "Title"), (string)element.Attribute("Url")));
                    break;
                case "ContentTypeBinding":
                    // A list's content type is a child of the site content type.
                    SPContentType parent = data.ContentTypes.First(c => c.Id.ToString() == (string)element.Attribute("ContentTypeId"));
                    string id = parent.Id + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant();
                    list.ContentTypes.Add(new SPContentType(new SPContentTypeId(id), parent.Name, parent.Fields));
                    list.Fields.AddRange(parent.Fields.Where(f => !list.Fields.Any(l => l.Id == f.Id)).Select(f => f.Copy()));
                    break;
                case "Receivers":
                    foreach (XElement receiver in element.Elements(sp + "Receiver"))
                        list.receivers.Add(new[] { receiver.Element(sp + "Type").Value, receiver.Element(sp + "Class").Value, receiver.Element(sp + "Assembly").Value });
                    break;
            }
        }

        /// <summary>Built-in types, or a custom one declared by FieldTypeClass in TEMPLATE/XML/fldtypes*.xml.</summary>
        private static SPField CreateField(string type, string name)
        {
            XElement declared = Directory.GetFiles(SPUtility.Hive("TEMPLATE", "XML"), "fldtypes*.xml")
                .SelectMany(f => XDocument.Load(f).Root.Elements("FieldType"))
                .FirstOrDefault(t => Property(t, "TypeName") == type);
            SPField field;
            if (declared != null)
                field = (SPField)Activator.CreateInstance(Type.GetType(Property(declared, "FieldTypeClass"), true), null, name);
            else if (type == "Choice")
                field = new SPFieldChoice(null, name);
            else if (type == "MultiColumn")
                field = new SPFieldMultiColumn(null, name);
            else
                field = new SPFieldText(null, name);
            field.TypeAsString = type;
            return field;
        }

        private static string Property(XElement fieldType, string name)
        {
            return fieldType.Elements("Field").Where(f => (string)f.Attribute("Name") == name).Select(f => f.Value).FirstOrDefault();
        }

        private static bool Flag(XElement element, string attribute, bool otherwise)
        {
            string value = (string)element.Attribute(attribute);
            return value == null ? otherwise : value.Equals("TRUE", StringComparison.OrdinalIgnoreCase);
        }

        private string Text(XElement element, string attribute) { return Localize((string)element.Attribute(attribute)); }

        private string Localize(string text) { return SPUtility.GetLocalizedString(text, null, web.Language); }
    }
}
