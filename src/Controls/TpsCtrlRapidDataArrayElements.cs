/*
 * Lists each element of a RAPID array instance in a two-column list of name and current value, and
 * reports which element the operator taps. Init walks the index combinations with one RapidData,
 * reads each value and keeps a copy of the indexes in the row's Tag. Tapping a row sets
 * SelectedArrayItem and raises SelectedArrayItemChanged. The caller can then change that element
 * and call UpdateSelectedElement to show the new value in the row.
 */
using System;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Dialog that lists the elements of an array instance with their values; tapping one selects it for a change.
	/// </summary>
	public class TpsCtrlRapidDataArrayElements : TpsCtrlRapidDataDialog
	{
		private ListView _listView = null;
		private ArrayItem _selectedItem = null;

		/// <summary>
		/// Raised when the operator taps an element.
		/// </summary>
		public event EventHandler SelectedArrayItemChanged;

		/// <summary>
		/// An element of the array: its indexes and the array instance.
		/// </summary>
		public class ArrayItem
		{
			private int[] _element = null;
			private RapidDataInfo _rdInfo = null;

			public ArrayItem(int[] element, RapidDataInfo rdInfo)
			{
				_element = element;
				_rdInfo = rdInfo;
			}

			public int[] Element
			{
				get { return _element; }
			}

			public RapidDataInfo RapidDataInfo
			{
				get { return _rdInfo; }
			}
		}

		public TpsCtrlRapidDataArrayElements()
		{
			try
			{
				InitializeComponent();
				ABBinit();
				this.Name = "PrgDataArrayElements";
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "TpsCtrlRapidDataArrayElements", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlRapidDataArrayElements", e);
			}
		}

		/// <summary>
		/// The element that was tapped last.
		/// </summary>
		public ArrayItem SelectedArrayItem
		{
			get { return _selectedItem; }
		}

		/// <summary>
		/// List every element of the array with its value.
		/// </summary>
		public void Init(RapidDataInfo rdInfo)
		{
			try
			{
				this.Text = string.Format(_tpsRM.GetString("VIEWRDA_TXT_ELEMENTSTITLE"), rdInfo.Name);
				_selectedItem = null;
				_listView.Items.Clear();
				int[] dims = rdInfo.Dimensions;
				// Indexes start at 1 and run up to each dimension's size.
				int[] index = new int[dims.Length];
				for (int i = 0; i < index.Length; i++)
				{
					index[i] = 1;
				}
				using (RapidData rd = new RapidData(rdInfo))
				{
					// Example with dims {2,3}: rows come out as
					// (1,1),(1,2),(1,3),(2,1),(2,2),(2,3). The step after (2,3) carries into
					// index[0], which becomes 3, and the loop stops.
					while (index[0] <= dims[0])
					{
						ListViewItem item = new ListViewItem(_elementName(rdInfo.Name, index));
						item.SubItems.Add(rd.ReadElement(index));
						// The index array changes on every pass, so each row gets its own clone.
						// Shared, every Tag would end up holding the final past-the-end index.
						item.Tag = new ArrayItem((int[])index.Clone(), rdInfo);
						_listView.Items.Add(item);
						// next index, the last one running fastest
						int d = index.Length - 1;
						index[d]++;
						while (d > 0 && index[d] > dims[d])
						{
							index[d] = 1;
							index[--d]++;
						}
					}
				}
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "Init", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "Init", e);
			}
		}

		/// <summary>
		/// Show the new value of the selected element.
		/// </summary>
		public void UpdateSelectedElement(string newValue)
		{
			try
			{
				if (_listView.SelectedItem != null)
				{
					// SubItems[1] is the value column that Init fills.
					_listView.SelectedItem.SubItems[1].Text = newValue;
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "UpdateSelectedElement", e);
			}
		}

		private void _onItemActivate(object sender, EventArgs e)
		{
			try
			{
				// Every row's Tag is the ArrayItem that Init stored.
				_selectedItem = (ArrayItem)_listView.SelectedItem.Tag;
				if (SelectedArrayItemChanged != null)
				{
					SelectedArrayItemChanged(this, EventArgs.Empty);
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_onItemActivate", ex);
			}
		}

		private void _onCloseClick(object sender, EventArgs e)
		{
			try
			{
				_close(DialogResult.OK);
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_onCloseClick", ex);
			}
		}

		private void InitializeComponent()
		{
			_listView = new ListView();
			_listView.View = View.Details;
			_listView.Bounds = new System.Drawing.Rectangle(0, 0, MainPanel.Width, MainPanel.Height - 50);
			_listView.Columns.Add(_tpsRM.GetString("VIEWRDA_TXT_NAMEH"), 200, HorizontalAlignment.Left);
			_listView.Columns.Add(_tpsRM.GetString("VIEWRDA_TXT_VALUEH"), 420, HorizontalAlignment.Left);
			_listView.ItemActivate += new EventHandler(_onItemActivate);
			MainPanel.Controls.Add(_listView);
			_addButton(_tpsRM.GetString("COMMON_TXT_CLOSE"), new EventHandler(_onCloseClick));
		}

		private void ABBinit()
		{
			_listView.Name = "PrgDataArrayElementsLV";
		}
	}
}
