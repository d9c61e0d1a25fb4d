/*
 * Compares SharePoint users by value: two users count as equal when both their Email and Name
 * properties match, through the IEqualityComparer<SPUser> interface.
 */
using System.Collections.Generic;

using Microsoft.SharePoint;

namespace de.solrevik.rz.campus.labs.Mailer2010.SPHelper
{
    #region SPUserComparer

    public class SPUserComparer : IEqualityComparer<SPUser>
    {
        #region IEqualityComparer<SPUser> Members

        public bool Equals(SPUser x, SPUser y)
        {
            return x.Email == y.Email && x.Name == y.Name;
        }

        public int GetHashCode(SPUser obj)
        {
          return base.GetHashCode();
        }

        #endregion
    }

    #endregion
}
