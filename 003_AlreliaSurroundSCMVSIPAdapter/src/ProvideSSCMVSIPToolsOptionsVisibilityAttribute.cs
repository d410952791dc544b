using System;
using Microsoft.VisualStudio.Shell;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// Shows the package's Tools Options page only in the given command UI context (the one the
	/// package's provider makes active).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class ProvideSSCMVSIPToolsOptionsVisibilityAttribute : RegistrationAttribute
	{
		private string _categoryName;
		private string _pageName;
		private string _commandUIGuid;

		public ProvideSSCMVSIPToolsOptionsVisibilityAttribute(string categoryName, string pageName, string commandUIGuid)
		{
			_categoryName = categoryName;
			_pageName = pageName;
			_commandUIGuid = commandUIGuid;
		}

		private string VisibilityKey
		{
			get { return "ToolsOptionsPages\\" + _categoryName + "\\" + _pageName + "\\VisibilityCmdUIContexts"; }
		}

		public override void Register(RegistrationContext context)
		{
			using (Key key = context.CreateKey(VisibilityKey))
			{
				key.SetValue(new Guid(_commandUIGuid).ToString("B"), 1);
			}
		}

		public override void Unregister(RegistrationContext context)
		{
			context.RemoveKey(VisibilityKey);
		}
	}
}
