/*
 * Registers one shared handler and command ID with an OleMenuCommandService under up to two
 * command sets: the normal set and the context set. Its properties then change both commands
 * together. For the context command, enabling is done by showing or hiding it. Getters read the
 * normal command first, fall back to the context command, and return false when neither was
 * created.
 */
using System.ComponentModel.Design;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	public class SSCMVSIPMenuCommand
	{
		MenuCommand _commandNormal = null;
		MenuCommand _commandContext = null;

		public SSCMVSIPMenuCommand(Microsoft.VisualStudio.Shell.OleMenuCommandService mcs,
		                                           System.EventHandler commonHandler,
		                                           int commonCmdID,
		                                           bool bCreateContextCommand,
		                                           bool bCreateNormalCommand)
		{
			if (bCreateNormalCommand)
			{
				// The two commands share the ID and differ only in the command-set GUID.
				CommandID ctmc1 = new CommandID(GuidList.guidSSCMVSIPAdapterCmdSet,  commonCmdID);
				_commandNormal = new MenuCommand(commonHandler, ctmc1);
				mcs.AddCommand(_commandNormal);
			}

			if (bCreateContextCommand)
			{
				CommandID ctmc1 = new CommandID(GuidList.guidSSCMVSIPAdapterContextCmdSet,  commonCmdID);
				_commandContext = new MenuCommand(commonHandler, ctmc1);
				mcs.AddCommand(_commandContext);
			}
		}

		public bool Enabled
		{
			set { if (_commandNormal != null) { _commandNormal.Enabled = value; }
			      // The context entry is hidden rather than greyed out when disabled.
			      if (_commandContext != null){ _commandContext.Visible = value; }
			    }
			get { if(_commandNormal != null){ return _commandNormal.Enabled;}
			      else if (_commandContext != null){ return _commandContext.Visible;}
			      else return false;}
	    }

		public bool EnabledContext
		{
			// Only the context entry changes here; the normal command keeps its state.
			set {if (_commandContext != null){ _commandContext.Visible = value; } }
			get {if (_commandContext != null){ return _commandContext.Visible;}
			     else return false;}
	    }

		public bool Visible
		{
			get { if(_commandNormal != null){ return _commandNormal.Visible;}
			      else if (_commandContext != null){ return _commandContext.Visible;}
			      else return false;}
			set { if(_commandNormal != null){ _commandNormal.Visible = value;}
			      if (_commandContext != null){ _commandContext.Visible = value;}

				}
		}
	}
}
