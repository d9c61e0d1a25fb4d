/*
 * Defines a text field for the sender address. Its default is the current user's email, or
 * noreply@ plus the server host name when the user has none. Validation rejects null, empty or non
 * user@host values before base validation runs. Editing goes through FromFieldControl.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Text.RegularExpressions;
using System.Net;

namespace de.solrevik.rz.campus.labs.Mailer2010
{
    public class FromField : SPFieldText
    {
        private static Regex regex = new Regex(@"(?<user>[^@]+)@(?<host>.+)", RegexOptions.IgnoreCase);

        public FromField(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { }

        public FromField(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName) { }

        public override string GetValidatedString(Object value)
        {
            if (value == null || string.IsNullOrEmpty(value.ToString()) || !regex.IsMatch(value.ToString()))
                throw new SPFieldValidationException("Ihr Account enthält keine gültige E-Mailadresse. " +
                    "Bitte wenden Sie sich an Ihren Administrator.");
            return base.GetValidatedString(value);
        }

        public override string DefaultValue
        {
            get
            {
                String email = SPContext.Current.Web.CurrentUser.Email;
                if (string.IsNullOrEmpty(email)) email = "noreply@" + Dns.GetHostName();
                return email;
            }
        }

        public override BaseFieldControl FieldRenderingControl
        {
            get
            {
                BaseFieldControl fieldControl = new FromFieldControl();
                fieldControl.FieldName = InternalName;
                return fieldControl;
            }
        }
    }
}
