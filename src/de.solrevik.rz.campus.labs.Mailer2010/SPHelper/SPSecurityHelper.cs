/*
 * Opens a site collection under the system account's user token, so callers can act with full
 * rights. GetElevatedSite takes the token from GetSystemToken and opens a new SPSite by the
 * collection's ID, which the caller must dispose.
 */
using System;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Workflow;

namespace de.solrevik.rz.campus.labs.Mailer2010.SPHelper
{
  public class SPSecurityHelper
  {
    public static SPSite GetElevatedSite(SPSite siteCollection)
    {
      SPUserToken sysToken = GetSystemToken(siteCollection);
      return new SPSite(siteCollection.ID, sysToken);
    }

    private static SPUserToken GetSystemToken(SPSite siteCollection)
    {
      // With this off, a denied read raises UnauthorizedAccessException here instead of
      // redirecting the request to the access-denied page.
      siteCollection.CatchAccessDeniedException = false;

      try
      {
        return siteCollection.SystemAccount.UserToken;
      }
      catch (UnauthorizedAccessException)
      {
        SPUserToken sysToken = null;
        SPSecurity.RunWithElevatedPrivileges(delegate()
        {
          using (SPSite spsite = new SPSite(siteCollection.ID))
          {
            sysToken = spsite.SystemAccount.UserToken;
          }
        });

        return sysToken;
      }
    }
  }
}
