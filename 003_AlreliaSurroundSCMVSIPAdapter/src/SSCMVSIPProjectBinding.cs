namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// Where the solution or one project is bound on the server: its branch and repository. An
	/// empty repository means unbound.
	/// </summary>
	public class SSCMVSIPProjectBinding
	{
		public bool IsSolution { get; set; }
		public string LocalPath { get; set; } = "";
		public string ShortName { get; set; } = "";
		public string Branch { get; set; } = "";
		public string Repository { get; set; } = "";
		public bool Bound { get; set; }
		public bool IsWorkingDirectory { get; set; }
	}
}
