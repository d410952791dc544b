/*
 * Runs the demo host once with no steps and checks its output for package load, provider
 * activation, output pane, a file glyph and solution close.
 */
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void HostLoadsThePackageAndOpensTheSolution()
        {
            string output = new Demo().Run();

            Assert.Contains("[host] package loaded; source control provider registered: True", output);
            Assert.Contains("[host] provider SSCMVSIPProviderService active: True", output);
            Assert.Contains("[host] output pane created: Alrelia Surround SCM", output);
            // Only the prefix is matched, so any glyph state for a.cs passes.
            Assert.Contains("[glyph] App/a.cs:", output);
            Assert.Contains("[host] closed Demo.sln", output);
        }
    }
}
