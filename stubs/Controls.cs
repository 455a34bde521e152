// Stand-in for the pendant's controls (host, Tps.Windows.Forms): plain Windows Forms underneath.
using System;
using System.Collections;
using System.Drawing;
using WinForms = System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// Base of the pendant's user controls.
	/// </summary>
	public class TpsControl : WinForms.UserControl
	{
	}

	public class TpsLabel : WinForms.Label
	{
	}

	public class Button : WinForms.Button
	{
	}

	public class ComboBox : WinForms.ComboBox
	{
		public ComboBox()
		{
			DropDownStyle = WinForms.ComboBoxStyle.DropDownList;
		}
	}

	/// <summary>
	/// The pendant's fonts.
	/// </summary>
	public static class TpsFont
	{
		public static readonly Font Font10 = new Font(FontFamily.GenericSansSerif, 8f);
		public static readonly Font Font10b = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Bold);
		public static readonly Font Font11 = new Font(FontFamily.GenericSansSerif, 9f);
		public static readonly Font Font12b = new Font(FontFamily.GenericSansSerif, 9f, FontStyle.Bold);
	}

	public class ListViewItem : WinForms.ListViewItem
	{
		public ListViewItem(string text) : base(text)
		{
		}
	}

	public class ColumnHeader : WinForms.ColumnHeader
	{
	}

	/// <summary>
	/// The columns of a ListView, as the pendant's ColumnHeaders.
	/// </summary>
	public class ColumnHeaderCollection : IEnumerable
	{
		private readonly WinForms.ListView.ColumnHeaderCollection _columns;

		internal ColumnHeaderCollection(WinForms.ListView.ColumnHeaderCollection columns)
		{
			_columns = columns;
		}

		public ColumnHeader this[int index]
		{
			get { return (ColumnHeader)_columns[index]; }
		}

		public int Count
		{
			get { return _columns.Count; }
		}

		public ColumnHeader Add(string text, int width, WinForms.HorizontalAlignment align)
		{
			ColumnHeader ch = new ColumnHeader();
			ch.Text = text;
			ch.Width = width;
			ch.TextAlign = align;
			_columns.Add(ch);
			return ch;
		}

		public IEnumerator GetEnumerator()
		{
			return _columns.GetEnumerator();
		}
	}

	/// <summary>
	/// The pendant's list: a tap on an item activates it.
	/// </summary>
	public class ListView : WinForms.ListView
	{
		private readonly DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeaderCollection _columns;
		private readonly WinForms.Timer _scopeTimer = new WinForms.Timer();
		private int _top = -1;

		/// <summary>Raised when the visible part of the list changes.</summary>
		public event EventHandler ScopeChange;

		public ListView()
		{
			_columns = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeaderCollection(base.Columns);
			FullRowSelect = true;
			HideSelection = false;
			MultiSelect = false;
			// the visible part changes with the top item, however the list was scrolled
			_scopeTimer.Interval = 200;
			_scopeTimer.Tick += delegate
			{
				int top = View != WinForms.View.Details || TopItem == null ? -1 : TopItem.Index;
				if (top >= 0 && top != _top)
				{
					_top = top;
					ScopeChange?.Invoke(this, EventArgs.Empty);
				}
			};
			_scopeTimer.Start();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_scopeTimer.Dispose();
			}
			base.Dispose(disposing);
		}

		public new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeaderCollection Columns
		{
			get { return _columns; }
		}

		/// <summary>The height of a row.</summary>
		public int ItemHeigth
		{
			get { return SmallImageList == null ? 0 : SmallImageList.ImageSize.Height; }
			set
			{
				SmallImageList = new WinForms.ImageList();
				SmallImageList.ImageSize = new Size(1, value);
			}
		}

		public bool ShowNumberOfItems { get; set; }
		public bool ShowSelection { get; set; }
		public bool SelectionEnabledOverScrollbuttons { get; set; }

		public ListViewItem SelectedItem
		{
			get { return SelectedItems.Count > 0 ? (ListViewItem)SelectedItems[0] : null; }
		}

		public int SelectedIndex
		{
			set
			{
				SelectedItems.Clear();
				Items[value].Selected = true;
				Items[value].Focused = true;
			}
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			if (SelectedItems.Count > 0)
			{
				base.OnItemActivate(e);
			}
		}

		protected override void OnItemActivate(EventArgs e)
		{
			// a tap activates (see OnClick), a double tap is two taps
		}

	}
}
