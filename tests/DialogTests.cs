/*
 * Drives the two settings dialogs through their named controls and checks which controls turn on,
 * what the properties return and when OK closes the dialog. Environment variables set beforehand
 * decide what the server search, the account picker and the password check see.
 */
using System;
using System.Linq;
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
                // Show creates the window handles; Controls[name] finds direct children by their
                // Name.
                dlg.Show();
                var authentication = (ComboBox)dlg.Controls["authenticationList"];
                var instances = (ComboBox)dlg.Controls["SQLInstanceList"];
                var user = (TextBox)dlg.Controls["textBoxSQLUserName"];
                var ok = (Button)dlg.Controls["okButton"];

                // At first Windows Authentication is chosen, the user box is off and OK is off.
                Assert.True(dlg.IsWindowsAuthentication);
                Assert.False(user.Enabled);
                Assert.False(ok.Enabled);

                // Choosing index 1 and the first instance turns the user box on, yet OK stays off
                // until a user name is typed.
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

        [Fact]
        public void SqlInstanceFindListsEachSqlServerOnceOrLeavesTheList()
        {
            using (var dlg = new SQLInstanceSettingsDlg())
            {
                dlg.Show();
                var find = (Button)dlg.Controls["butFindExistingInstance"];
                var instances = (ComboBox)dlg.Controls["SQLInstanceList"];

                // Going by the expected lists, FILES1 with type 2 is not taken as a SQL Server,
                // while types 4 and 5, which both hold the SV_TYPE_SQLSERVER bit 0x4, are. A
                // search that finds nothing keeps (local), a successful one replaces it, and the
                // repeated SQL1 is listed once.
                Environment.SetEnvironmentVariable("STUB_SERVERS", "FILES1=2");
                find.PerformClick();
                Assert.Equal(new[] { "(local)" }, instances.Items.Cast<string>());

                Environment.SetEnvironmentVariable("STUB_SERVERS", "SQL1=4;FILES1=2;SQL2=5;SQL1=4");
                find.PerformClick();
                Assert.Equal(new[] { "SQL1", "SQL2" }, instances.Items.Cast<string>());
            }
        }

        [Fact]
        public void ServiceAccountDialogTakesThePickedAccountAndClosesOnItsPassword()
        {
            // OTHER\jdoe has the same user name as the picked CORP\jdoe but a different password,
            // and the dialog must still close on Secret1.
            Environment.SetEnvironmentVariable("STUB_PICKER_SELECTION", "WinNT://CORP/jdoe");
            Environment.SetEnvironmentVariable("STUB_ACCOUNTS", @"OTHER\jdoe=x;CORP\jdoe=Secret1");
            using (var dlg = new ServiceAccountSettingsDlg())
            {
                dlg.Show();
                ((Button)dlg.Controls["buttonFind"]).PerformClick();
                // DoEvents lets the messages queued by the click run before ServiceAccount is
                // read.
                Application.DoEvents();
                Assert.Equal(@"CORP\jdoe", dlg.ServiceAccount);

                dlg.Controls["textBoxPassword"].Text = "Secret1";
                dlg.Controls["textBoxConfirmation"].Text = "Secret1";
                ((Button)dlg.Controls["okButton"]).PerformClick();
                Assert.Equal(DialogResult.OK, dlg.DialogResult);
                Assert.Equal("CORP", dlg.DomainName);
                Assert.Equal("jdoe", dlg.UserName);
            }
        }

        [Fact]
        public void IsValidAccountRefusesWrongPasswordAndEmptyUser()
        {
            Environment.SetEnvironmentVariable("STUB_ACCOUNTS", @"CORP\jdoe=Secret1");
            // jdoe@corp finds the CORP\jdoe entry although the domain's case differs, while
            // secret1 fails, so the password comparison respects case.
            Assert.True(ServiceAccountSettingsDlg.IsValidAccount("jdoe@corp", "Secret1"));
            Assert.False(ServiceAccountSettingsDlg.IsValidAccount(@"CORP\jdoe", "secret1"));
            Assert.False(ServiceAccountSettingsDlg.IsValidAccount("", "Secret1"));
        }
    }
}
