// Stand-in for the pendant's menus and command bar (host, Tps.Windows.Forms).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using WinForms = System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// A menu: a list of menu items.
	/// </summary>
	public class Menu
	{
		private readonly MenuItemCollection _items;

		public Menu()
		{
			_items = new MenuItemCollection(this);
		}

		public MenuItemCollection MenuItems
		{
			get { return _items; }
		}

		internal Menu Parent { get; set; }

		/// <summary>Raised when the menu or one of its items changes.</summary>
		internal event EventHandler Changed;

		internal void OnChanged()
		{
			Changed?.Invoke(this, EventArgs.Empty);
			if (Parent != null)
			{
				Parent.OnChanged();
			}
		}
	}

	public class MainMenu : Menu
	{
	}

	/// <summary>
	/// A command of the command bar, or of its pop-up menu.
	/// </summary>
	public class MenuItem : Menu
	{
		private string _text;
		private bool _enabled = true, _checked, _pressed;

		public event EventHandler Click;
		public event EventHandler PopUp;

		public MenuItem() : this(string.Empty)
		{
		}

		public MenuItem(string text)
		{
			_text = text;
		}

		public string Text
		{
			get { return _text; }
			set { _text = value; OnChanged(); }
		}

		public bool Enabled
		{
			get { return _enabled; }
			set { _enabled = value; OnChanged(); }
		}

		public bool Checked
		{
			get { return _checked; }
			set { _checked = value; OnChanged(); }
		}

		public bool Pressed
		{
			get { return _pressed; }
			set { _pressed = value; OnChanged(); }
		}

		public bool Toggle { get; set; }
		public Image Image { get; set; }
		public Image ImageSelected { get; set; }
		public int Width { get; set; }

		public int Index
		{
			get { return Parent == null ? -1 : Parent.MenuItems.IndexOf(this); }
		}

		/// <summary>
		/// The user taps the item.
		/// </summary>
		internal void OnClick()
		{
			if (Toggle)
			{
				Pressed = !Pressed;
			}
			Click?.Invoke(this, EventArgs.Empty);
		}

		internal void OnPopUp()
		{
			PopUp?.Invoke(this, EventArgs.Empty);
		}
	}

	public class MenuItemCollection : IEnumerable
	{
		private readonly Menu _owner;
		private readonly List<MenuItem> _items = new List<MenuItem>();

		internal MenuItemCollection(Menu owner)
		{
			_owner = owner;
		}

		public MenuItem this[int index]
		{
			get { return _items[index]; }
		}

		public int Count
		{
			get { return _items.Count; }
		}

		public int Add(MenuItem item)
		{
			item.Parent = _owner;
			_items.Add(item);
			_owner.OnChanged();
			return _items.Count - 1;
		}

		public bool Contains(MenuItem item)
		{
			return _items.Contains(item);
		}

		public int IndexOf(MenuItem item)
		{
			return _items.IndexOf(item);
		}

		public void Remove(MenuItem item)
		{
			_items.Remove(item);
			_owner.OnChanged();
		}

		public void RemoveAt(int index)
		{
			_items.RemoveAt(index);
			_owner.OnChanged();
		}

		public void Clear()
		{
			_items.Clear();
			_owner.OnChanged();
		}

		public IEnumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}
	}

	/// <summary>
	/// The row of command buttons at the bottom of a view; an item with items opens them as a pop-up menu.
	/// </summary>
	public class CommandBar : WinForms.Control
	{
		private MainMenu _menu;

		public CommandBar()
		{
			DoubleBuffered = true;
		}

		public MainMenu Menu
		{
			get { return _menu; }
			set
			{
				if (_menu != null)
				{
					_menu.Changed -= _onMenuChanged;
				}
				_menu = value;
				_menu.Changed += _onMenuChanged;
				Invalidate();
			}
		}

		private void _onMenuChanged(object sender, EventArgs e)
		{
			Invalidate();
		}

		private Rectangle _bounds(int index)
		{
			int left = 0;
			for (int i = 0; i < index; i++)
			{
				left += _menu.MenuItems[i].Width;
			}
			return new Rectangle(left, 0, _menu.MenuItems[index].Width, Height);
		}

		protected override void OnPaint(WinForms.PaintEventArgs e)
		{
			e.Graphics.Clear(Color.LightGray);
			for (int i = 0; _menu != null && i < _menu.MenuItems.Count; i++)
			{
				MenuItem mi = _menu.MenuItems[i];
				Rectangle r = _bounds(i);
				if (mi.Pressed)
				{
					e.Graphics.FillRectangle(Brushes.Silver, r);
				}
				e.Graphics.DrawRectangle(Pens.Gray, r.X, r.Y, r.Width - 1, r.Height - 1);
				string text = mi.Text == string.Empty && mi.Image != null ? "[" + mi.Image.Tag + "]" : mi.Text;
				WinForms.TextRenderer.DrawText(e.Graphics, text + (mi.MenuItems.Count > 0 ? " ^" : string.Empty), TpsFont.Font11, r,
					mi.Enabled ? Color.Black : Color.Gray, WinForms.TextFormatFlags.HorizontalCenter | WinForms.TextFormatFlags.VerticalCenter);
			}
			base.OnPaint(e);
		}

		protected override void OnMouseUp(WinForms.MouseEventArgs e)
		{
			base.OnMouseUp(e);
			for (int i = 0; _menu != null && i < _menu.MenuItems.Count; i++)
			{
				MenuItem mi = _menu.MenuItems[i];
				Rectangle r = _bounds(i);
				if (r.Contains(e.Location) && mi.Enabled && (mi.Text != string.Empty || mi.Image != null))
				{
					if (mi.MenuItems.Count > 0)
					{
						mi.OnPopUp();
						WinForms.ContextMenu popup = new WinForms.ContextMenu();
						foreach (MenuItem sub in mi.MenuItems)
						{
							MenuItem item = sub;
							WinForms.MenuItem w = new WinForms.MenuItem(item.Text, delegate { item.OnClick(); });
							w.Enabled = item.Enabled;
							w.Checked = item.Checked;
							popup.MenuItems.Add(w);
						}
						popup.Show(this, new Point(r.Left, 0));
					}
					else
					{
						mi.OnClick();
					}
					return;
				}
			}
		}
	}
}
