/*
 * Each test's constructor writes a users file naming alice with password s3cret into a new
 * temporary folder and points SSCM_SERVER_ROOT at it. The test then calls SSCMAPI.Connect and
 * checks the SSCMResult: the right password connects, a wrong one fails with a reason, and an
 * empty user name is an invalid parameter.
 */
using System;
using System.IO;
using Alrelia.SurroundSCM.API;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Connects through SSCMAPI to a server folder made for the test (the SCM server stand-in).
    /// </summary>
    public class SSCMAPITests
    {
        public SSCMAPITests()
        {
            string root = Path.Combine(Path.GetTempPath(), "sscm-api-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            File.WriteAllText(Path.Combine(root, "users"), "alice s3cret\n");
            // The variable is process-wide, so each test's constructor sets it anew just before
            // that test connects.
            Environment.SetEnvironmentVariable("SSCM_SERVER_ROOT", root);
        }

        [Fact]
        public void ConnectKeepsTheCookie()
        {
            SSCMContext context;
            SSCMResult result = SSCMAPI.Connect("localhost", 4900, "alice", "s3cret", out context);

            Assert.True(result.IsOk());
            // This is the first connection to a new server folder, which gets cookie 1.
            Assert.Equal(1, context.cookie);
        }

        [Fact]
        public void WrongPasswordFailsAndSaysWhy()
        {
            SSCMContext context;
            SSCMResult result = SSCMAPI.Connect("localhost", 4900, "alice", "wrong", out context);

            Assert.False(result.IsOk());
            Assert.Contains("wrong password", SSCMAPI.GetLastError(result));
        }

        [Fact]
        public void EmptyUserIsAnInvalidParameter()
        {
            SSCMContext context;
            SSCMResult result = SSCMAPI.Connect("localhost", 4900, "", "s3cret", out context);

            Assert.True(result.InvalidParameter());
        }
    }
}
