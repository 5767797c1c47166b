/*
 * Hosts child controls over list-view sub-items. SetSubItem registers a control for an item and
 * column, replaces any control already there, and adds the new one hidden. On each paint message,
 * WndProc drops entries whose item has left Items and moves every remaining control onto its
 * sub-item's bounds, shrunk by 4 pixels on each side. Controls for rows above TopItem are hidden.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;

namespace LorreTro.Manager.Tools
{
	/// <summary>
	/// http://support.microsoft.com/default.aspx?scid=kb%3Ben-us%3B831051&x=16&y=13
	/// </summary>
	public class ListViewEx : ListView
	{
		private readonly List<EmbeddedControl> _controls = new List<EmbeddedControl>();

		private class EmbeddedControl
		{
			public Control control;
			public ListViewItem lvi;
			public int subItem;
		}

		private const int WM_PAINT = 0x000F;

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_PAINT)
			{
				var removedControls = _controls.Where(p => !Items.Contains(p.lvi)).ToList();
				foreach (EmbeddedControl control in removedControls)
				{
					Controls.Remove(control.control);
					_controls.Remove(control);
				}
				foreach (EmbeddedControl ec in _controls)
				{
					Rectangle rc = ec.lvi.SubItems[ec.subItem].Bounds;
					rc.Inflate(-4, -4);
					// Rows scrolled above TopItem have a lower Index, so their controls are
					// hidden. Rows below the visible area still get Visible = true and their
					// bounds.
					if (TopItem != null && TopItem.Index <= ec.lvi.Index)
					{
						ec.control.Visible = true;
						ec.control.Bounds = rc;
					}
					else
					{
						ec.control.Visible = false;
					}
				}
			}
			base.WndProc(ref m);
		}

		public void SetSubItem(ListViewItem lvi, int subItem, Control control)
		{
			var oldControl = _controls.FirstOrDefault(p => (p.lvi.Equals(lvi)) && (p.subItem.Equals(subItem)));
			if (oldControl != null)
			{
				Controls.Remove(oldControl.control);
				_controls.Remove(oldControl);
			}

			if (control != null)
			{
				control.Visible = false;
				Controls.Add(control);
				_controls.Add(new EmbeddedControl { lvi = lvi, control = control, subItem = subItem });
			}
		}
	}
}
