using System;
using Microsoft.VisualStudio.Shell;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// Registers the package for the solution properties it keeps in the .sln under the given
	/// key, so that Visual Studio loads it to read them back.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class ProvideSSCMVSIPSolutionPropsAttribute : RegistrationAttribute
	{
		private string _propName;

		public ProvideSSCMVSIPSolutionPropsAttribute(string propName)
		{
			_propName = propName;
		}

		public override void Register(RegistrationContext context)
		{
			using (Key key = context.CreateKey("SolutionPersistence\\" + _propName))
			{
				key.SetValue("", context.ComponentType.GUID.ToString("B"));
			}
		}

		public override void Unregister(RegistrationContext context)
		{
			context.RemoveKey("SolutionPersistence\\" + _propName);
		}
	}
}
