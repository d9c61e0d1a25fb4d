using System.Collections.Generic;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Workflow;

namespace de.solrevik.rz.campus.labs.Mailer2010.SPHelper
{
  /// <summary>Helper class to encapsulate all SPUser/Group operations</summary>
  public class SPUserHelper
  {
    /// <summary>Get all users of a SPGroup</summary>
    /// <param name="spGroup">SPGroup</param>
    /// <returns>List of users</returns>
    public static List<SPUser> GetUsersBy(SPGroup spGroup)
    {
      List<SPUser> UserList = new List<SPUser>();

      if (spGroup != null)
      {
        foreach (SPUser User in spGroup.Users)
          UserList.Add(User);
      }

      return UserList;
    }

    /// <summary>Get all users of a SPGroup except the current user</summary>
    /// <param name="spGroup">SPGroup</param>
    /// <returns>List of users</returns>
    public static List<SPUser> GetUsersBy(SPGroup spGroup, SPWeb webSite)
    {
      List<SPUser> UserList = new List<SPUser>();

      if (spGroup != null)
      {
        // The group is read again through an elevated site, so its members can be listed even when
        // the calling user may not view them.
        using(SPSite rootSite = SPSecurityHelper.GetElevatedSite(webSite.Site))
        {
          using(SPWeb root = rootSite.OpenWeb(webSite.ID))
          {
            // get users in group
            SPGroup localSpGroup = root.SiteGroups.GetByID(spGroup.ID);
            foreach (SPUser User in localSpGroup.Users)
            {
              // Tokens are compared rather than objects, since the group's users come from the
              // elevated web and are not the same instances as the caller's user. The elevated web's
              // own current user is the system account, so the caller is taken from webSite.
              if (User.UserToken.CompareUser(webSite.CurrentUser.UserToken) == false) // do not add current user
                UserList.Add(User);
            }
          }
        }
      }

      return UserList;
    }

    public static SPGroup FindGroup(SPWeb spWebSite, string groupName)
    {
      SPGroup group = null;

      if (spWebSite != null)
      {
        // The groups are read through an elevated site, so a group is found even when the calling
        // user may not see it.
        using(SPSite rootSite = SPSecurityHelper.GetElevatedSite(spWebSite.Site))
        {
          // open a sub web without administrator
          using (SPWeb root = rootSite.OpenWeb(spWebSite.ID))
          {
            // Web groups are searched before site groups, so a web group wins when both have the
            // same name. Name matching is case-sensitive.
            foreach (SPGroup groupEntry in root.Groups)
            {
              if (groupEntry.Name == groupName)
              {
                // The group is returned through the caller's web, since the elevated web is
                // disposed when this method leaves its using blocks.
                group = spWebSite.SiteGroups.GetByID(groupEntry.ID);
                return group;
              }
            }

            foreach (SPGroup groupEntry in root.SiteGroups)
            {
              if (groupEntry.Name == groupName)
              {
                group = spWebSite.SiteGroups.GetByID(groupEntry.ID);
                return group;
              }
            }
          }
        }
      }

      // Null when the web is null or no group has that name.
      return group;
    }
  }
}
