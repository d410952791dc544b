/*
 * Turns semicolon-separated wildcard lists into anchored regular expressions, then tests file
 * names and project-relative paths against them. SetIgnoredFileSettings fills both lists, and
 * until it has run, or when both settings are blank, nothing counts as ignored. IsIgnoredName
 * tries the extension patterns first and then the name patterns. IsIgnoredPath applies only the
 * name patterns, testing each segment of the path.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    public class SSCMVSIPIgnoredFileManager
    {
        private List<Regex> _ignorednames = new List<Regex>();
        private List<Regex> _ignoredextensions = new List<Regex>();
        
        private List<Regex> IgnoredNames 
        {
          set { _ignorednames = value; }
          get { return _ignorednames;  }
        }

        private List<Regex> IgnoredExtensions
        {
            set { _ignoredextensions = value; }
            get { return _ignoredextensions; }
        }

        public void SetIgnoredFileSettings(string sExtensions, string sNames)
        {
            // Clearing first makes each call replace the earlier settings rather than add to them.
            // A null argument throws on the Split calls below.
            IgnoredExtensions.Clear();
            IgnoredNames.Clear();

            string[] exclusions;
            string escapedregex;

            // extensions
            exclusions = sExtensions.Split(';');
            foreach (string extension in exclusions)
            {
                escapedregex = extension.Trim();
                if (escapedregex.Length > 0)
                {
                    // Escaping keeps dots literal, and then the escaped * and ? become wildcards
                    // again: "*.obj" turns into ^.*\.obj$, so "a.obj" matches but "a.objx" does
                    // not. No options are given, so matching is case-sensitive.
                    IgnoredExtensions.Add(new Regex("^" + Regex.Escape(escapedregex).Replace(@"\*", ".*").Replace(@"\?", ".") + "$"));
                }
            }

            // names
            exclusions = sNames.Split(';');           
            foreach (string name in exclusions)
            {
                escapedregex = name.Trim();
                if (escapedregex.Length > 0)
                {
                    IgnoredNames.Add(new Regex("^" + Regex.Escape(escapedregex).Replace(@"\*", ".*").Replace(@"\?", ".") + "$"));
                }
            }
        }

        public bool IsIgnoredName(string sName)
        {
            bool bIgnored = false;

            if (IgnoredExtensions.Count > 0 && sName.Length > 0)
            {
                foreach (Regex regex in IgnoredExtensions)
                {
                    if (regex.IsMatch(sName))
                    {
                        bIgnored = true;
                        break;
                    }
                }
            }

            // This is skipped once an extension pattern has matched, and the length check means an
            // empty name is never ignored.
            if ( !bIgnored && IgnoredNames.Count > 0 && sName.Length > 0)
            {
                foreach (Regex regex in IgnoredNames)
                {
                    if (regex.IsMatch(sName))
                    {
                        bIgnored = true;
                        break;
                    }
                }
            } 

            return bIgnored;
        }
        
        public bool IsIgnoredPath(string sPath, string sProjectRoot)
        {
            bool bIgnored = false;

            if (IgnoredNames.Count > 0 && sPath.Length > 0 && sPath.StartsWith(sProjectRoot))
            {
                // Only paths under the root are examined. For example, "C:\p\bin\a.dll" with root
                // "C:\p" leaves "\bin\a.dll", which is trimmed and split into bin and a.dll, so
                // the file name is also tested.
                string sRelPath = sPath.Substring(sProjectRoot.Length);
                string[] folders;

                sRelPath = sRelPath.Trim('\\');
                folders = sRelPath.Split('\\');

                foreach (string folder in folders)
                {
                    foreach (Regex regex in IgnoredNames)
                    {
                        if (regex.IsMatch(folder))
                        {
                            bIgnored = true;
                            break;
                        }
                    }

                    // Scanning stops at the first segment that matches.
                    if (bIgnored == true)
                    {
                        break;
                    }
                }

            }

            return bIgnored;
        }
    }
}
