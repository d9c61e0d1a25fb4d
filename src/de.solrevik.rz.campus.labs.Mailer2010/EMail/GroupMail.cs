using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using de.solrevik.rz.campus.labs.Mailer2010.SPHelper;

namespace de.solrevik.rz.campus.labs.Mailer2010.EMail
{
    /// <summary>
    /// A mail from one sender to the members of some groups and to other addresses. Each
    /// recipient gets a mail of his own.
    /// </summary>
    public class GroupMail
    {
        private SPUser sender;
        private string smtpServer;
        private List<SPGroup> groups = new List<SPGroup>();
        private List<string> others = new List<string>();

        public GroupMail(SPUser sender)
        {
            this.sender = sender;
            Priority = MailPriority.Normal;
            LogMessages = new List<string>();
        }

        public string Subject { get; set; }
        public string Message { get; set; }
        public bool IsHTML { get; set; }
        public MailPriority Priority { get; set; }
        public int MailsSent { get; private set; }
        public int MailsWithError { get; private set; }
        public List<string> LogMessages { get; private set; }

        /// <summary>
        /// Takes the outbound SMTP server of the first web application that has one.
        /// </summary>
        /// <returns>false when no web application has one</returns>
        public bool SetSPSMTPServer(SPWebApplicationCollection webApplications)
        {
            foreach (SPWebApplication webApplication in webApplications)
            {
                if (webApplication.OutboundMailServiceInstance != null && !string.IsNullOrEmpty(webApplication.OutboundMailServiceInstance.Server.Address))
                {
                    smtpServer = webApplication.OutboundMailServiceInstance.Server.Address;
                    return true;
                }
            }
            return false;
        }

        public void AddGroup(SPGroup group)
        {
            groups.Add(group);
        }

        public List<SPGroup> GetAddedGroups()
        {
            return groups;
        }

        public void AddOther(string address)
        {
            others.Add(address);
        }

        /// <summary>
        /// Sends one mail to each member of the added groups (each person once) and to each other
        /// address. A recipient that can't be sent to is counted and logged, and the rest are sent.
        /// </summary>
        /// <returns>the log, preceded by the localized error text when any mail failed</returns>
        public string SendGroupMail(SPWeb web)
        {
            List<SPUser> users = new List<SPUser>();
            foreach (SPGroup group in groups)
                users.AddRange(SPUserHelper.GetUsersBy(group, web));
            List<string> recipients = users.Distinct(new SPUserComparer()).Select(user => user.Email).ToList();
            recipients.AddRange(others);

            List<string> failed = new List<string>();
            using (SmtpClient client = new SmtpClient(smtpServer))
            {
                foreach (string recipient in recipients)
                {
                    try
                    {
                        MailMessage mail = new MailMessage(sender.Email, recipient, Subject, Message);
                        mail.IsBodyHtml = IsHTML;
                        mail.Priority = Priority;
                        client.Send(mail);
                        MailsSent++;
                        LogMessages.Add(recipient);
                    }
                    catch (Exception ex)
                    {
                        MailsWithError++;
                        failed.Add(recipient);
                        LogMessages.Add(recipient + ": " + ex.Message);
                    }
                }
            }

            StringBuilder log = new StringBuilder();
            if (MailsWithError > 0)
                log.AppendLine(string.Format(SPUtility.GetLocalizedString("$Resources:Mailer,Error_Mails", "Mailer", web.Language),
                    recipients.Count, string.Join(", ", failed)));
            foreach (string logMessage in LogMessages)
                log.AppendLine(logMessage);
            return log.ToString();
        }
    }
}
