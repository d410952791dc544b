namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// The solution and project file extensions the package recognizes, indexed by
	/// SSCMVSIPExtensionIndex: the solution first, then 22 project kinds.
	/// </summary>
	public static class SSCMVSIPExtensions
	{
		private static readonly string[] _extensions = {
			".sln", ".csproj", ".vbproj", ".vcproj", ".vcxproj", ".vjsproj", ".fsproj", ".dbp",
			".etp", ".vdproj", ".wixproj", ".sqlproj", ".pyproj", ".njsproj", ".jsproj", ".shproj",
			".dwproj", ".rptproj", ".modelproj", ".ccproj", ".wapproj", ".deployproj", ".vsixproj" };

		/// <summary>
		/// The extension with its leading dot, or "" for an index outside the table.
		/// </summary>
		public static string GetExtensionForExtensionIndex(SSCMVSIPExtensionIndex index)
		{
			int i = (int)index;
			return (i >= 0 && i < _extensions.Length) ? _extensions[i] : "";
		}
	}
}
