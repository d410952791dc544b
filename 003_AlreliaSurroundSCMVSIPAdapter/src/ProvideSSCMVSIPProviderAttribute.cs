using System;
using Microsoft.VisualStudio.Shell;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// Registers the package as a source control provider: its registry name, its provider
	/// service and the resource that holds its name as the user sees it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class ProvideSSCMVSIPProviderAttribute : RegistrationAttribute
	{
		private string _registryName;
		private string _uiNameResourceKey;

		public ProvideSSCMVSIPProviderAttribute(string registryName, string uiNameResourceKey)
		{
			_registryName = registryName;
			_uiNameResourceKey = uiNameResourceKey;
		}

		private string ProviderKey(RegistrationContext context)
		{
			return "SourceControlProviders\\" + context.ComponentType.GUID.ToString("B");
		}

		public override void Register(RegistrationContext context)
		{
			using (Key provider = context.CreateKey(ProviderKey(context)))
			{
				provider.SetValue("", _registryName);
				provider.SetValue("Service", typeof(SSCMVSIPProviderService).GUID.ToString("B"));
				using (Key name = provider.CreateSubkey("Name"))
				{
					name.SetValue("", _uiNameResourceKey);
					name.SetValue("Package", context.ComponentType.GUID.ToString("B"));
				}
			}
		}

		public override void Unregister(RegistrationContext context)
		{
			context.RemoveKey(ProviderKey(context));
		}
	}
}
