using System;
using System.Collections.Generic;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// The bindings of the solution and its projects, by local path (SSCMVSIPCache fills and reads
	/// it; the bind/unbind dialog shows and changes it).
	/// </summary>
	public class SSCMVSIPBindingInfo
	{
		private Dictionary<string, SSCMVSIPProjectBinding> _bindings =
			new Dictionary<string, SSCMVSIPProjectBinding>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Every binding, the solution's first.
		/// </summary>
		public ICollection<SSCMVSIPProjectBinding> Bindings
		{
			get { return _bindings.Values; }
		}

		public void Clear()
		{
			_bindings.Clear();
		}

		public void SetProjectBinding(string localPath, SSCMVSIPProjectBinding binding)
		{
			_bindings[localPath] = binding;
		}

		/// <summary>
		/// The binding for the path, or null when there is none.
		/// </summary>
		public SSCMVSIPProjectBinding GetProjectBinding(string localPath)
		{
			SSCMVSIPProjectBinding binding;
			_bindings.TryGetValue(localPath, out binding);
			return binding;
		}
	}
}
