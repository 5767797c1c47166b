/*
 * Checks how SelectSingleAccountDialog turns the picker's WinNT path into a domain and a user, and
 * what it returns when nothing is picked.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace LorreTro.Manager.Tools.Tests
{
    public class ObjectPickerWrapperTests
    {
        [Fact]
        public void SelectSingleAccountDialogReadsThreePartPathsAndCancel()
        {
            using (var parent = new Control())
            {
                string domainName;
                string userName;
                Environment.SetEnvironmentVariable("STUB_PICKER_SELECTION", "WinNT://region/CORP/jdoe");
                Assert.True(ObjectPickerWrapper.SelectSingleAccountDialog(parent, out domainName, out userName));
                Assert.Equal("CORP", domainName);
                Assert.Equal("jdoe", userName);

                // No selection gives false and leaves both outputs null, as a cancel would.
                Environment.SetEnvironmentVariable("STUB_PICKER_SELECTION", null);
                Assert.False(ObjectPickerWrapper.SelectSingleAccountDialog(parent, out domainName, out userName));
                Assert.Null(domainName);
                Assert.Null(userName);
            }
        }
    }
}
