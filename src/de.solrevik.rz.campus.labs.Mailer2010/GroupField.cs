/*
 * Defines a multi-column list field that is edited through GroupFieldControl; validation passes
 * the value unchanged to the base class.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace de.solrevik.rz.campus.labs.Mailer2010
{
    public class GroupField : SPFieldMultiColumn
    {
        public GroupField(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { }

        public GroupField(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName) { }
        
        public override BaseFieldControl FieldRenderingControl
        {
            get {
                // A new control is built on each read and bound to this field by its internal
                // name.
                BaseFieldControl fieldControl = new GroupFieldControl();
                fieldControl.FieldName = InternalName;
                return fieldControl;
            }
        }

        public override string GetValidatedString(object value)
        {
            return base.GetValidatedString(value);
        }
    }
}
