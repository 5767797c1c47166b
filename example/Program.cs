using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorreTro.Manager.Tools.Example
{
    /// <summary>
    /// Asks for the SQL Server instance and the service account, as a setup program would, and
    /// shows what was chosen.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main()
        {
            using (var sqlDlg = new SQLInstanceSettingsDlg())
            using (var accountDlg = new ServiceAccountSettingsDlg())
            {
                if (sqlDlg.ShowDialog() != DialogResult.OK)
                {
                    Console.WriteLine("SQL instance settings cancelled.");
                    return 1;
                }
                if (accountDlg.ShowDialog() != DialogResult.OK)
                {
                    Console.WriteLine("Service account settings cancelled.");
                    return 1;
                }

                string[][] settings =
                {
                    new[] { "SQL instance", sqlDlg.SQLInstance },
                    new[] { "Authentication", sqlDlg.IsWindowsAuthentication ? "Windows Authentication" : "SQL Server Authentication as " + sqlDlg.SQLUserName },
                    new[] { "Instance on this machine", Utils.IsLocalMachineName(sqlDlg.SQLInstance.Split('\\')[0]).ToString() },
                    new[] { "Service account domain", accountDlg.DomainName },
                    new[] { "Service account user", accountDlg.UserName },
                };
                foreach (var setting in settings)
                    Console.WriteLine("{0}: {1}", setting[0], setting[1]);
                ShowSummary(settings);
            }
            return 0;
        }

        private static void ShowSummary(string[][] settings)
        {
            var list = new ListViewEx { Dock = DockStyle.Fill, View = View.Details };
            list.Columns.Add("Setting", 160);
            list.Columns.Add("Value", 260);
            foreach (var setting in settings)
            {
                var item = list.Items.Add(setting[0]);
                item.SubItems.Add(string.Empty);
                list.SetSubItem(item, 1, new TextBox { Text = setting[1], ReadOnly = true });
            }
            using (var form = new Form { Text = "Settings", ClientSize = new Size(440, 160) })
            {
                form.Controls.Add(list);
                Application.Run(form);
            }
        }
    }
}
