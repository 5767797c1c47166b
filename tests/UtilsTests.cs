/*
 * Runs the Utils helpers on edge cases: how logins split, which host names count as this machine,
 * a SecureString round trip including null, and the Server Core check for several SKUs.
 */
using System;
using Xunit;

namespace LorreTro.Manager.Tools.Tests
{
    public class UtilsTests
    {
        [Theory]
        [InlineData(@"A\b@c", "A", "b@c")]
        [InlineData("bob@corp", "corp", "bob")]
        [InlineData("", null, "")]
        public void GetDomainAndUserNameSplitsBackslashFirstThenAt(string login, string domain, string user)
        {
            string domainName;
            string userName;
            Utils.GetDomainAndUserName(login, out domainName, out userName);
            Assert.Equal(domain, domainName);
            Assert.Equal(user, userName);
        }

        [Fact]
        public void IsLocalMachineNameKnowsThisMachineOnly()
        {
            Assert.True(Utils.IsLocalMachineName("."));
            Assert.True(Utils.IsLocalMachineName("localhost"));
            // The reserved .invalid top-level name never resolves, so it cannot name this machine.
            Assert.False(Utils.IsLocalMachineName("no-such-host.invalid"));
        }

        [Fact]
        public void SecureStringRoundTripKeepsTheText()
        {
            Assert.Equal("p@ss word", Utils.SecureStringToString(Utils.StringToSecureString("p@ss word")));
            Assert.Null(Utils.SecureStringToString(Utils.StringToSecureString(null)));
        }

        [Theory]
        [InlineData("13", true)]
        [InlineData("42", true)]
        [InlineData("7", false)]
        public void IsServerCoreByOperatingSystemSku(string sku, bool serverCore)
        {
            // STUB_OS_SKU reaches isServerCore as the OperatingSystemSKU of Win32_OperatingSystem
            // through the System.Management replacement.
            Environment.SetEnvironmentVariable("STUB_OS_SKU", sku);
            Assert.Equal(serverCore, Utils.isServerCore());
        }
    }
}
