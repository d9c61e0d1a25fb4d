using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Administration;
using System.Collections.Generic;
using System.Net.Mail;
using System.Text;
using de.solrevik.rz.campus.labs.Mailer2010.SPHelper;
using de.solrevik.rz.campus.labs.Mailer2010.EMail;

namespace de.solrevik.rz.campus.labs.Mailer2010.GroupMailerEventReceiver
{
    /// <summary>
    /// List Item Events
    /// </summary>
    public class GroupMailerEventReceiver : SPItemEventReceiver
    {
        //ID's of the fields in SPN_EMailGroup
        private static Guid logFieldId = new Guid("{9da97a8a-1da5-4a77-98d3-4bc10456e700}");
        /// <summary>
        /// These are field IDs. The handlers look up each list's internal names from them, because
        /// AfterProperties is keyed by internal name.
        /// </summary>
        private static Guid toFieldId = new Guid("{1666d8ea-d8b8-4db9-a32f-8f72b6ebf58b}");
        private static Guid othersFieldId = new Guid("{15f259a2-3ee8-439f-8bee-f4280b5b2ee7}");
        private static Guid subjectFieldId = new Guid("{fa564e0f-0c70-4ab9-b863-0177e6ddd247}");
        private static Guid messageHTMLFieldId = new Guid("{7662cd2c-f069-4dba-9e35-082cf976e170}");
        private static Guid messageTextFieldId = new Guid("{fc2e188e-ba91-48c9-9dd3-16431afddd50}");
        private static Guid priorityFieldId = new Guid("{A33B83F4-E29B-4b15-9253-111266B7745B}");
        private static Guid sentFieldId = new Guid("{6ca7bd7f-b490-402e-af1b-2813cf087b1e}");
        private static Guid errorFieldId = new Guid("{c4e0f350-52cc-4ede-904c-dd71a3d11f7d}");
        
        private static SPContentTypeId htmlContentType = new SPContentTypeId("0x01004FCF65D9EE9F4A77B44323133433DC1A");

        /// <summary>
        /// An item is being added.
        /// </summary>
        public override void ItemAdding(SPItemEventProperties properties)
        {
            string toField = string.Empty;
            string othersField = string.Empty;
            string subjectField = string.Empty;
            string messageContentField = string.Empty;
            string htmlContentField = string.Empty;
            string priorityField = string.Empty;
            string logField = string.Empty;
            string sentField = string.Empty;
            string errorField = string.Empty;
            SPContentType contentType = null;
            uint lang;
            string webTitle = string.Empty;
            string webUrl = string.Empty;

            // use the url and id of the web
            using (SPWeb web = properties.OpenWeb())
            {
                lang = web.Language;
                webTitle = web.Title;
                webUrl = web.Url;
                //Read the guids of the fields in SPN_EMailGroup list
                toField = web.Lists[properties.ListId].Fields[toFieldId].InternalName;
                othersField = web.Lists[properties.ListId].Fields[othersFieldId].InternalName;
                subjectField = web.Lists[properties.ListId].Fields[subjectFieldId].InternalName;
                foreach (SPContentType ct in web.Lists[properties.ListId].ContentTypes)
                {
                    // The last list content type derived from the HTML mail type wins. If there is
                    // none, contentType stays null and the name comparison below throws inside the
                    // try.
                    if (ct.Id.IsChildOf(htmlContentType))
                    {
                        contentType = ct;
                    }
                }
                htmlContentField = web.Lists[properties.ListId].Fields[messageHTMLFieldId].InternalName;
                messageContentField = web.Lists[properties.ListId].Fields[messageTextFieldId].InternalName;
                priorityField = web.Lists[properties.ListId].Fields[priorityFieldId].InternalName;
                logField = web.Lists[properties.ListId].Fields[logFieldId].InternalName;
                sentField = web.Lists[properties.ListId].Fields[sentFieldId].InternalName;
                errorField = web.Lists[properties.ListId].Fields[errorFieldId].InternalName;
            }


            // create a new group mail
            GroupMail gm = new GroupMail(properties.Web.CurrentUser);
            
            // Every failure from here on is written to the log field, and the entry is still
            // added.
            try
            {
                // set the server name
                if (!gm.SetSPSMTPServer(SPWebService.ContentService.WebApplications))
                    throw new SmtpException("No SMTP server found, please contact your SharePoint administrator");

                // fill the to-area of the new group mail
                foreach (string groupName in properties.AfterProperties[toField].GetValuesFrom())
                {
                    // Names that do not resolve to a group are skipped. Groups must be added
                    // before GenerateFooter, which lists GetAddedGroups.
                    SPGroup group = SPUserHelper.FindGroup(properties.Web, groupName);
                    if (group != null) 
                    { 
                        // add the single group
                        gm.AddGroup(group);
                    }
                }

                // fill the to-field of the new group mail
                foreach (string other in properties.AfterProperties[othersField].GetSemicolaSeparatedEntries())
                    gm.AddOther(other);

                // set the subject
                gm.Subject = properties.AfterProperties[subjectField].ToString();

                // fill the html or text content
                if((string)properties.AfterProperties["ContentType"] == contentType.Name)
                {
                    // IsHTML must be set before GenerateFooter runs, since it picks the HTML or
                    // plain-text footer from it.
                    gm.IsHTML = true;
                    // With no body value, only the footer is appended to whatever Message already
                    // holds.
                    if (properties.AfterProperties[htmlContentField] != null)
                    {
                        gm.Message = properties.AfterProperties[htmlContentField].ToString();
                    }
                }
                else
                {
                    gm.IsHTML = false;
                    if (properties.AfterProperties[messageContentField] != null)
                    {
                        gm.Message = properties.AfterProperties[messageContentField].ToString();
                    }
                }
                //Generate footer for the mail text    
                GenerateFooter(gm, lang, webTitle, webUrl);

                // get the priority
               string prioLow = SPUtility.GetLocalizedString("$Resources:Mailer,MailPriority_Low", "Mailer", lang);
               // The priority choice is matched against localized display text in the web's
               // language. A value that matches neither Low nor High gives Normal.
               string prioHigh = SPUtility.GetLocalizedString("$Resources:Mailer,MailPriority_High", "Mailer", lang);

                // set the priority
                if (properties.AfterProperties[priorityField]!= null)
                {
                    // Priority is only assigned when the field has a value.
                    gm.Priority = System.Net.Mail.MailPriority.Normal;
                    if (properties.AfterProperties[priorityField].ToString() == prioLow)
                        gm.Priority = System.Net.Mail.MailPriority.Low;
                    else if (properties.AfterProperties[priorityField].ToString() == prioHigh)
                        gm.Priority = System.Net.Mail.MailPriority.High;
                }
                

                // send the mail
                properties.AfterProperties[logField] = gm.SendGroupMail(properties.Web);
            }
            catch (Exception ex)
            {
                // The log is the exception message followed by the messages GroupMail had gathered
                // so far.
                StringBuilder strB = new StringBuilder().AppendLine(ex.Message);
                foreach (string logMessage in gm.LogMessages)
                {
                    strB.AppendLine(logMessage);
                }
                properties.AfterProperties[logField] = strB.ToString();
            }
            //This is now outside the Try-Catch clause so that these paramerters are passed whether mail send successfully or not.
            finally
            {
                // The counts are written whether or not sending succeeded, so a partly sent mail
                // still records its sent and failed totals.
                properties.AfterProperties[sentField] = gm.MailsSent.ToString();
                properties.AfterProperties[errorField] = gm.MailsWithError.ToString();
            }
        }

        /// <summary>
        /// Validate the item updating event.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemUpdating(SPItemEventProperties properties)
        {
            //It is in the conditions that items updating are not allowed because of a bug when updating item programatically, 
            properties.Status = SPEventReceiverStatus.CancelWithError;
            // Every update is cancelled with the localized "ErrorMsg" text, so an entry can't be
            // changed once it is added.
            using (SPWeb web = properties.OpenWeb())
            {
                //get the current web lang
                uint lang = web.Language;
                //get the error msg for updated not allowed
                properties.ErrorMessage = SPUtility.GetLocalizedString("$Resources:Mailer,ErrorMsg", "Mailer", lang);
            }
            properties.Cancel = true;
        }

        /// <summary>
        /// An item was added.
        /// </summary>
        public override void ItemAdded(SPItemEventProperties properties)
        {
            base.ItemAdded(properties);

            //update new item with group 
            SPListItem currentItem = properties.ListItem;
            // The item is indexed by field ID rather than by internal name.
            if (currentItem != null)
            {
                List<SPGroup> groups = new List<SPGroup>();

                //Get the groups to added 
                foreach (string groupName in SPListHelper.GetValues(currentItem[toFieldId]))
                {
                    // Groups are resolved again from the saved value; names that no longer resolve
                    // are skipped, as when the mail was sent.
                    SPGroup group = SPUserHelper.FindGroup(properties.Web, groupName);
                    if (group != null)
                        groups.Add(group);
                }

                //Add to-permissions
                SPListHelper.SetListItemPermissions(currentItem, groups, properties.Web.CurrentUser);
                //turn off currently
                this.EventFiringEnabled = false;
                try
                {
                    //update item
                    currentItem.Update();
                }
                finally
                {
                    //turn event receiving on again
                    this.EventFiringEnabled = true;
                }
            }
        }

        /// <summary>
        /// Generates a footer for the mail text and appends it to the actual text
        /// </summary>
        /// <param name="gm">GroupMail gm for the current mail</param>
        /// <param name="lang">lang of the current web</param>
        /// <param name="webname">Title in TopNavigationbar</param>
        /// <param name="weburl">URL in TopNavigationbar</param>
        private static void GenerateFooter(GroupMail gm, uint lang, string webname, string weburl)
        {
            // Appends a localized footer naming the site and the recipient groups. It expects
            // IsHTML to be set and the groups to be added.
            StringBuilder strB = new StringBuilder(string.Empty);

                //Append footertext for HTML-mails
                if (gm.IsHTML)
                {
                    strB.AppendLine();
                    strB.AppendLine("<p style=\"font-size:0.7em;\">");
                    strB.AppendLine("-- ");
                    strB.AppendLine("<br />");
                    strB.Append(SPUtility.GetLocalizedString("$Resources:Mailer,Footer_Part1", "Mailer", lang));
                    strB.Append(" ");
                    // Title and URL are inserted into the link as they are.
                    strB.Append("<a href=\"" + weburl + "\">" + webname + "</a>");
                    strB.Append(" ");
                    strB.Append(SPUtility.GetLocalizedString("$Resources:Mailer,Footer_Part2", "Mailer", lang));
                    strB.Append(" ");
                    // Part3 is used for exactly one group and Part4 for any other count.
                    if (gm.GetAddedGroups().Count == 1)
                    {
                        strB.Append(SPUtility.GetLocalizedString("$Resources:Mailer,Footer_Part3", "Mailer", lang));
                    }
                    else
                    {
                        strB.Append(SPUtility.GetLocalizedString("$Resources:Mailer,Footer_Part4", "Mailer", lang));
                    }
                    strB.Append(" ");
                    foreach (SPGroup group in gm.GetAddedGroups())
                    {
                        strB.Append("\"");
                        strB.Append(group.Name);
                        strB.Append("\"");
                        strB.Append(", ");
                    }
                    
                    // With groups present, this drops the comma of the last ", ": "\"A\", \"B\", "
                    // becomes "\"A\", \"B\" " before Part6. Without groups there is no comma to drop.
                    if (gm.GetAddedGroups().Count > 0)
                        strB.Remove(strB.Length - 2, 1);
                    strB.Append(SPUtility.GetLocalizedString("$Resources:Mailer,Footer_Part6", "Mailer", lang));
                    strB.AppendLine(".");
                    strB.AppendLine("</p>");
                }

                //..else: append footertext for plain text mails
                else
                {
                    strB.AppendLine();
                    strB.AppendLine();
                    strB.AppendLine("-- ");
                    strB.Append(SPUtility.GetLocalizedString("$Resources:Mailer,Footer_Part1", "Mailer", lang));
                    strB.Append(" ");
                    strB.Append(webname + " <" + weburl + ">");
                    strB.Append(" ");
                    strB.Append(SPUtility.GetLocalizedString("$Resources:Mailer,Footer_Part2", "Mailer", lang));
                    strB.Append(" ");
                    if (gm.GetAddedGroups().Count == 1)
                    {
                        strB.Append(SPUtility.GetLocalizedString("$Resources:Mailer,Footer_Part3", "Mailer", lang));
                    }
                    else
                    {
                        strB.Append(SPUtility.GetLocalizedString("$Resources:Mailer,Footer_Part4", "Mailer", lang));
                    }
                    strB.Append(" ");
                    foreach (SPGroup group in gm.GetAddedGroups())
                    {
                        strB.Append("\"");
                        strB.Append(group.Name);
                        strB.Append("\"");
                        strB.Append(", ");
                    }
                    
                    // This is the same trailing-comma removal as in the HTML branch.
                    if (gm.GetAddedGroups().Count > 0)
                        strB.Remove(strB.Length - 2, 1);
                    strB.Append(SPUtility.GetLocalizedString("$Resources:Mailer,Footer_Part6", "Mailer", lang));
                    strB.AppendLine(".");
                }

            //append footer text to the mail text
            gm.Message += strB.ToString();
        }
    }
}
