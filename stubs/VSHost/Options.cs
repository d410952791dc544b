// Visual Studio host stand-in (see Program.cs): the Tools Options dialog with the package's page.
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;

namespace VSHost
{
    public static class Options
    {
        public static void Show(Package package, List<string> settings)
        {
        }
    }
}
