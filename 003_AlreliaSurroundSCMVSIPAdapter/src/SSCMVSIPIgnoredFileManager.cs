/*
 * Turns semicolon-separated wildcard lists into anchored regular expressions and tests names or
 * project-relative paths against them. SetIgnoredFileSettings fills both lists; before that every
 * test returns false. IsIgnoredName tries extension patterns, then name patterns, against the
 * whole name, while IsIgnoredPath uses only name patterns, one path segment at a time.
 */
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	#region SSCMVSIPIgnoredFileManager
	public class SSCMVSIPIgnoredFileManager
	{
		#region Members

		private List<Regex> _ignorednames = new List<Regex>();
		private List<Regex> _ignoredextensions = new List<Regex>();
		#endregion

		#region Constructor
		public SSCMVSIPIgnoredFileManager()
		{
		}
		#endregion

		#region Properties
		private List<Regex> IgnoredNames
		{
			get
			{
				return _ignorednames;
			}

			set
			{
				_ignorednames = value;
			}
		}

		private List<Regex> IgnoredExtensions
		{
			get
			{
				return _ignoredextensions;
			}

			set
			{
				_ignoredextensions = value;
			}
		}

		#endregion

		#region Methods

		public void SetIgnoredFileSettings(string sExtensions, string sNames)
		{
			// Clearing first makes each call replace the earlier settings rather than add to them.
			IgnoredExtensions.Clear();
			IgnoredNames.Clear();
            
			// Add Ignored Extensions
			string[] splitTokens = sExtensions.Split(new char[] { ';' });
			foreach (string s in splitTokens)
			{
				string sStripped = s.Trim();
				// Blank tokens, as from "a;;b;", are skipped.
				if (sStripped.Length > 0)
				{
				
					// Escaping turns * and ? into \* and \?, which are rewritten as .* and . so
					// only the wildcards stay special; "*.obj" becomes ^.*\.obj$, which must match
					// the whole name.
					IgnoredExtensions.Add(new Regex("^" + Regex.Escape(sStripped).Replace("\\*", ".*" ).Replace("\\?", ".") +"$"));
				}
			}
			// Add Ignored Names
			splitTokens = sNames.Split(new char[] { ';' });
			foreach (string s in splitTokens)
			{
				string sStripped = s.Trim();
				if (sStripped.Length > 0)
				{
					IgnoredNames.Add(new Regex("^" + Regex.Escape(sStripped).Replace("\\*", ".*").Replace("\\?", ".") + "$"));
                }
			}
		}


		public bool IsIgnoredName(string sName)
		{
			bool bResult = false;
			// check extensions first
			if (IgnoredExtensions.Count > 0 && sName.Length > 0)
			{
				foreach (Regex exp in IgnoredExtensions)
				{
					if (exp.IsMatch(sName))
					{
						bResult = true;
						break;
					}
				}
			}
			if (!bResult)
			{
				// name next
				if (IgnoredNames.Count > 0 && sName.Length > 0)
				{
					foreach (Regex exp in IgnoredNames)
					{
						if (exp.IsMatch(sName))
						{
							bResult = true;
							break;
						}
					}
				}
			}

			return bResult;
		}

		public bool IsIgnoredPath(string sPath, string sProjectRoot)
		{
			bool bResult = false;
			// An empty path, no name patterns, or a path outside sProjectRoot yields false.
			if (IgnoredNames.Count > 0 && sPath.Length > 0)
			{
				// First, strip away the projectroot, so we are left with just the non-project hierarchy path
				if (sPath.StartsWith(sProjectRoot))
				{
					string sNoProjectRoot = sPath.Substring(sProjectRoot.Length);
					// Remove any leading "\"
					sNoProjectRoot.Trim(new char[] { '\\' });
					// For root C:\Proj and path C:\Proj\bin\a.cs the segments include bin and
					// a.cs, so the file name is tested along with each folder.
					string[] ignoredPath = sNoProjectRoot.Split(new char[] { '\\' });
					foreach (string sPathNode in ignoredPath)
					{
						// check individual folders in the nonprojectrelative path
						foreach (Regex exp in IgnoredNames)
						{
							if (exp.IsMatch(sPathNode))
							{
								bResult = true;
								break;
							}
						}
						// The inner break only leaves the pattern loop; this ends the segment loop
						// too.
						if (bResult)
						{
							break;
						}
					}
				}
			}

			return bResult;
		}

		#endregion
	}

	#endregion

}
