/*
 * Checks that ListViewEx keeps one control per cell: a second SetSubItem on the same cell takes
 * the first control off the list, and the new control stays hidden until a paint places it over
 * its cell. Once its item is removed, the next refresh takes the control away too.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace LorreTro.Manager.Tools.Tests
{
    public class ListViewExTests
    {
        [Fact]
        public void EmbeddedControlFollowsItsCellAndLeavesWithItsItem()
        {
            using (var form = new Form { ClientSize = new Size(300, 200) })
            {
                var list = new ListViewEx { Dock = DockStyle.Fill, View = View.Details };
                list.Columns.Add("Setting", 100);
                list.Columns.Add("Value", 150);
                var item = list.Items.Add("a");
                item.SubItems.Add(string.Empty);
                form.Controls.Add(list);
                form.Show();

                var first = new Panel();
                var second = new Panel();
                list.SetSubItem(item, 1, first);
                list.SetSubItem(item, 1, second);
                Assert.False(list.Controls.Contains(first));
                Assert.False(second.Visible);

                list.Refresh();
                Rectangle cell = item.SubItems[1].Bounds;
                // Inflate(-4, -4) pulls each edge in by 4 pixels, so a 150-pixel-wide cell leaves
                // a control 142 pixels wide.
                cell.Inflate(-4, -4);
                Assert.True(second.Visible);
                Assert.Equal(cell, second.Bounds);

                list.Items.Remove(item);
                list.Refresh();
                Assert.False(list.Controls.Contains(second));
            }
        }
    }
}
