using System.Windows.Forms;
using Xunit;

// Windows Forms runs on one thread here: the tests that open windows run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorreTro.Manager.Tools.Tests
{
    public class DialogTests
    {
        [Fact]
        public void SqlInstanceDialogEnablesOkAndCredentialsByAuthentication()
        {
            using (var dlg = new SQLInstanceSettingsDlg())
            {
                dlg.Show();
                var authentication = (ComboBox)dlg.Controls["authenticationList"];
                var instances = (ComboBox)dlg.Controls["SQLInstanceList"];
                var user = (TextBox)dlg.Controls["textBoxSQLUserName"];
                var ok = (Button)dlg.Controls["okButton"];

                Assert.True(dlg.IsWindowsAuthentication);
                Assert.False(user.Enabled);
                Assert.False(ok.Enabled);

                authentication.SelectedIndex = 1;
                instances.SelectedIndex = 0;
                Assert.True(user.Enabled);
                Assert.False(ok.Enabled);

                user.Text = "sa";
                Assert.True(ok.Enabled);
                Assert.Equal("(local)", dlg.SQLInstance);
                Assert.Equal("sa", dlg.SQLUserName);

                authentication.SelectedIndex = 0;
                Assert.False(user.Enabled);
            }
        }
    }
}
