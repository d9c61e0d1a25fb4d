using System;
using System.Collections.Generic;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Workflow;

namespace de.solrevik.rz.campus.labs.Mailer2010.SPHelper
{
	public class SPListHelper
	{
    public static void SetListItemPermissions(SPListItem item, List<SPGroup> groups, SPUser user)
    {
      // Permissions are changed through an elevated site, so the change works even when the
      // calling user lacks the right to manage them.
      using (SPSite site = SPSecurityHelper.GetElevatedSite(item.Web.Site))
      {
        using (SPWeb web = site.OpenWeb(item.Web.ID))
        {
          // The item is fetched again from the elevated web so that its changes are made under
          // system rights.
          SPListItem currentItem = web.Lists[item.ParentList.ID].Items[item.UniqueId];

          // Apply the unique role on the item
          if (currentItem.HasUniqueRoleAssignments)
          {

            // seems that there are some entries already
            // --> delete a bunch of them
            currentItem.ResetRoleInheritance();
            currentItem.BreakRoleInheritance(false); // breaks now allow to delete the admin

            // remove all of them
            if (currentItem.RoleAssignments.Count > 0)
            {
              foreach (SPRoleAssignment roleAssignmentsTemp in currentItem.RoleAssignments)
              {
                // Whatever assignments still remain lose all their bindings, so only the groups,
                // user and owners added below keep access.
                roleAssignmentsTemp.RoleDefinitionBindings.RemoveAll();
                roleAssignmentsTemp.Update();
              }
            }
          }
          else
          {
            // The item gets its own permissions with no inherited entries copied.
            currentItem.BreakRoleInheritance(false);
          }

          foreach (SPGroup group in groups)
          {
            // register all groups as participant
            SPRoleAssignment assignmentGroup = new SPRoleAssignment(group);
            // Each listed group is given read access only; an empty list gives no groups access.
            SPRoleDefinition roleDefGroup = web.RoleDefinitions.GetByType(SPRoleType.Reader);
            assignmentGroup.RoleDefinitionBindings.Add(roleDefGroup);
            currentItem.RoleAssignments.Add(assignmentGroup);
          }
          // add the user itself as administrator --> has priority
          SPRoleAssignment assignment = new SPRoleAssignment(user);
          SPRoleDefinition roleDef = web.RoleDefinitions.GetByType(SPRoleType.Administrator);
          assignment.RoleDefinitionBindings.Add(roleDef);
          currentItem.RoleAssignments.Add(assignment);

          // also add the site admins --> otherwise you can't access or delete the item
          if (web.AssociatedOwnerGroup != null) // could be nole because it is not available in subsites
          {
            SPRoleAssignment assignmentAdmins = new SPRoleAssignment(web.AssociatedOwnerGroup);
            SPRoleDefinition roleDefAdmins = web.RoleDefinitions.GetByType(SPRoleType.Administrator);
            assignmentAdmins.RoleDefinitionBindings.Add(roleDefAdmins);
            currentItem.RoleAssignments.Add(assignmentAdmins);
          }
        }
      }
    }

		public static List<string> GetValues(object afterProperties)
		{
			List<string> entries = new List<string>();

			if (afterProperties != null)
			{
				if (string.IsNullOrEmpty(afterProperties.ToString()) == false)
				{
					try
					{
						// Multi-value text is split into its parts; a malformed value throws
						// ArgumentException and yields an empty list.
						SPFieldMultiColumnValue columnValues = new SPFieldMultiColumnValue(afterProperties.ToString());
						for (int i = 0; i < columnValues.Count; i++)
						{
							entries.Add(columnValues[i]);
						}
					}
					catch (ArgumentException)
					{
						// no entries found, ignore exception
					}
				}
			}

			return entries;
		}
	}
}
