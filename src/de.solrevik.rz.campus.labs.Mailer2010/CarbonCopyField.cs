/*
 * Defines a text field for carbon-copy addresses. The value is split on semicolons, and each
 * non-blank trimmed part must match an email pattern before base validation runs. Editing goes
 * through CarbonCopyFieldControl.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Text.RegularExpressions;

namespace de.solrevik.rz.campus.labs.Mailer2010
{
    public class CarbonCopyField : SPFieldText
    {
        private static Regex regex = new Regex(@"^\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$",RegexOptions.IgnoreCase);
        public CarbonCopyField(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { }

        public CarbonCopyField(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName) { }

        public override string GetValidatedString(Object value)
        {
            if (value != null && !string.IsNullOrEmpty(value.ToString()))
            {
                string[] addresses = value.ToString().Split(';');
                foreach (string addr in addresses)
                {
                    if (!string.IsNullOrEmpty(addr.Trim()) && !regex.IsMatch(addr.Trim()))
                        throw new SPFieldValidationException("Dieses Feld enthält mindestens eine ungültige E-Mailadresse.");
                }
            }

            return base.GetValidatedString(value);
        }

        public override BaseFieldControl FieldRenderingControl
        {
            get
            {
                BaseFieldControl fieldControl = new CarbonCopyFieldControl();
                fieldControl.FieldName = InternalName;
                return fieldControl;
            }
        }
    }
}
