/*
 * Extension methods that turn a raw field value into a list of strings, returning an empty list
 * for null or empty input. GetValuesFrom parses the value as a multi-column field value and keeps
 * its parts, returning nothing if parsing throws ArgumentException. GetSemicolaSeparatedEntries
 * removes every space and splits on semicolons.
 */
using System;
using System.Collections.Generic;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Workflow;

namespace de.solrevik.rz.campus.labs.Mailer2010.SPHelper
{
  /// <summary>Helper class to encapsulate string operations on field values</summary>
  public static class SPStringHelper
  {
    /// <summary>Get all items from metadata 'person' field</summary>
    /// <param name="afterProperties">Value of the field (could be null)</param>
    /// <returns>List of userstrings</returns>
    public static List<string> GetValuesFrom(this object afterProperties)
    {
      List<string> entries = new List<string>();

      if (afterProperties != null)
      {
        if (string.IsNullOrEmpty(afterProperties.ToString()) == false)
        {
          try
          {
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
    
    public static List<string> GetSemicolaSeparatedEntries(this object afterProperties)
    {
      List<string> entries = new List<string>();

      if (afterProperties != null)
      {
        if (string.IsNullOrEmpty(afterProperties.ToString()) == false)
        {
          // All spaces are removed, including those inside an entry: "a b; c;;d" becomes
          // "ab;c;;d", which splits into "ab", "c", "" and "d".
          string normalizedString = afterProperties.ToString().Replace(" ", string.Empty);
          string[] splitEntries = normalizedString.Split(';');

          foreach(string entry in splitEntries)
          {
            // This drops the empty pieces left by leading, trailing or doubled semicolons, so the
            // example yields "ab", "c" and "d".
            if(string.IsNullOrEmpty(entry) == false)
              entries.Add(entry);
          }
        }
      }

      return entries;
    }
  }
}
