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
                Console.WriteLine("Server Core: {0}", Utils.isServerCore());
                ShowSummary(settings);
            }
            return 0;
        }

        private static void ShowSummary(string[][] settings)
        {
            // The image list only makes the rows 24 pixels high, so that a TextBox fits in a cell.
            var list = new ListViewEx { Dock = DockStyle.Fill, View = View.Details, SmallImageList = new ImageList { ImageSize = new Size(1, 24) } };
            list.Columns.Add("Setting", 160);
            list.Columns.Add("Value", 260);
            foreach (var setting in settings)
            {
                var item = list.Items.Add(setting[0]);
                // The cell holds the value too: Mono keeps the controls of a ListView under its own
                // item window, so there the text shows instead of the TextBox.
                item.SubItems.Add(setting[1]);
                list.SetSubItem(item, 1, new TextBox { Text = setting[1], ReadOnly = true });
            }
            using (var form = new Form { Text = "Settings", ClientSize = new Size(440, 160) })
            {
                form.Controls.Add(list);
                // Mono paints the ListView window itself only on a refresh, a resize or a column change.
                form.Shown += (sender, e) => list.Refresh();
                Application.Run(form);
            }
        }
    }
}
