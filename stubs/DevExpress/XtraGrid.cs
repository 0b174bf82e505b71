// Stand-in for the DevExpress grid (DevExpress.XtraGrid and its Views, Columns and ViewInfo
// namespaces) that RENVAFEN uses: a GridControl showing its data source in a System.Windows.Forms
// DataGridView, and a GridView giving the row, focus and hit-test members RENVAFEN calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
	public class GridControl : Control
	{
		private readonly DataGridView _grid;

		private object _dataSource;

		private ColumnView _mainView;

		public GridControl()
		{
			_grid = new DataGridView
			{
				Dock = DockStyle.Fill,
				AllowUserToAddRows = false,
				AllowUserToDeleteRows = false,
				MultiSelect = false,
				RowHeadersVisible = false,
				SelectionMode = DataGridViewSelectionMode.FullRowSelect,
				AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
			};
			Controls.Add(_grid);
			MainView = new GridView();
		}

		internal DataGridView Grid => _grid;

		public object DataSource
		{
			get { return _dataSource; }
			set
			{
				_dataSource = value;
				RefreshDataSource();
			}
		}

		/// <summary>
		/// The view that shows the rows; a GridView unless another is set.
		/// </summary>
		public ColumnView MainView
		{
			get { return _mainView; }
			set
			{
				_mainView?.Attach(null);
				_mainView = value;
				_mainView?.Attach(this);
			}
		}

		/// <summary>
		/// Reads the data source again, so rows added or changed since show.
		/// </summary>
		public void RefreshDataSource()
		{
			if (_grid.BindingContext == null && BindingContext == null)
			{
				_grid.BindingContext = new BindingContext();
			}
			_grid.DataSource = null;
			IEnumerable<string> strings = _dataSource as IEnumerable<string>;
			if (strings == null)
			{
				_grid.DataSource = _dataSource;
			}
			else
			{
				// A list of strings shows as one text column of the strings (bound, the grid would
				// show their one property, Length).
				_grid.Columns.Clear();
				_grid.Columns.Add("Column", "Column");
				foreach (string text in strings)
				{
					_grid.Rows.Add(text);
				}
			}
			_mainView?.PopulateColumns();
		}
	}
}

namespace DevExpress.XtraGrid.Views.Base
{
	/// <summary>
	/// A view of the rows of a GridControl. A row handle is the row's index in the view.
	/// </summary>
	public class ColumnView : Component
	{
		public GridControl GridControl { get; private set; }

		/// <summary>
		/// Raised for each column when the view makes its columns from the data source; the sender is
		/// the column.
		/// </summary>
		public event EventHandler ColumnChanged;

		public int FocusedRowHandle
		{
			get
			{
				DataGridView grid = GridControl?.Grid;
				return grid?.CurrentCell == null ? -1 : grid.CurrentCell.RowIndex;
			}
			set
			{
				DataGridView grid = GridControl?.Grid;
				if (grid == null || value < 0 || value >= grid.Rows.Count)
				{
					return;
				}
				foreach (DataGridViewCell cell in grid.Rows[value].Cells)
				{
					if (cell.Visible)
					{
						grid.CurrentCell = cell;
						break;
					}
				}
			}
		}

		public int RowCount => GridControl?.Grid.Rows.Count ?? 0;

		/// <summary>
		/// The data item of the row (a DataRowView for a table, the string for a list of strings), or
		/// null for no such row.
		/// </summary>
		public object GetRow(int rowHandle)
		{
			DataGridView grid = GridControl?.Grid;
			if (grid == null || rowHandle < 0 || rowHandle >= grid.Rows.Count)
			{
				return null;
			}
			return grid.Rows[rowHandle].DataBoundItem ?? grid.Rows[rowHandle].Cells[0].Value;
		}

		internal virtual void Attach(GridControl gridControl)
		{
			GridControl = gridControl;
			PopulateColumns();
		}

		internal void PopulateColumns()
		{
			if (GridControl == null)
			{
				return;
			}
			foreach (DataGridViewColumn gridColumn in GridControl.Grid.Columns)
			{
				ColumnChanged?.Invoke(new GridColumn(gridColumn), EventArgs.Empty);
			}
		}
	}
}

namespace DevExpress.XtraGrid.Views.Grid
{
	public class GridView : ColumnView
	{
		public GridView()
		{
		}

		public GridOptionsView OptionsView { get; } = new GridOptionsView();

		public GridOptionsFilter OptionsFilter { get; } = new GridOptionsFilter();

		/// <summary>
		/// Raised with the view as sender when the grid is double-clicked.
		/// </summary>
		public event EventHandler DoubleClick;

		/// <summary>
		/// The index of the first row shown at the top.
		/// </summary>
		public int TopRowIndex
		{
			get
			{
				DataGridView grid = GridControl?.Grid;
				return grid == null || grid.Rows.Count == 0 ? 0 : Math.Max(0, grid.FirstDisplayedScrollingRowIndex);
			}
			set
			{
				DataGridView grid = GridControl?.Grid;
				if (grid != null && value >= 0 && value < grid.Rows.Count)
				{
					grid.FirstDisplayedScrollingRowIndex = value;
				}
			}
		}

		/// <summary>
		/// What lies at a point given in the GridControl's coordinates.
		/// </summary>
		public ViewInfo.GridHitInfo CalcHitInfo(Point pt)
		{
			DataGridView grid = GridControl.Grid;
			DataGridView.HitTestInfo hit = grid.HitTest(pt.X - grid.Left, pt.Y - grid.Top);
			return new ViewInfo.GridHitInfo(hit.Type == DataGridViewHitTestType.ColumnHeader);
		}

		internal override void Attach(GridControl gridControl)
		{
			if (GridControl != null)
			{
				GridControl.Grid.DoubleClick -= OnGridDoubleClick;
			}
			base.Attach(gridControl);
			if (gridControl != null)
			{
				gridControl.Grid.DoubleClick += OnGridDoubleClick;
			}
		}

		private void OnGridDoubleClick(object sender, EventArgs e)
		{
			DoubleClick?.Invoke(this, e);
		}
	}

	public class GridOptionsView
	{
		/// <summary>
		/// This grid has no filter row; the setting is kept.
		/// </summary>
		public bool ShowAutoFilterRow { get; set; }
	}

	public class GridOptionsFilter
	{
		/// <summary>
		/// This grid has no filter editor; the setting is kept.
		/// </summary>
		public bool AllowFilterEditor { get; set; } = true;
	}
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
	public class GridHitInfo
	{
		public GridHitInfo(bool inColumn)
		{
			InColumn = inColumn;
		}

		/// <summary>
		/// True when the point is on a column header.
		/// </summary>
		public bool InColumn { get; }
	}
}

namespace DevExpress.XtraGrid.Columns
{
	public class GridColumn
	{
		internal GridColumn(DataGridViewColumn column)
		{
			OptionsColumn = new OptionsColumn(column);
		}

		public OptionsColumn OptionsColumn { get; }
	}

	public class OptionsColumn
	{
		internal OptionsColumn(DataGridViewColumn column)
		{
			Column = column;
		}

		internal DataGridViewColumn Column { get; }

		/// <summary>
		/// False makes the column's cells read-only.
		/// </summary>
		public bool AllowEdit
		{
			get { return !Column.ReadOnly; }
			set { Column.ReadOnly = !value; }
		}

		/// <summary>
		/// Rows are picked as a whole in this grid, so no single cell takes the focus; the setting is
		/// kept.
		/// </summary>
		public bool AllowFocus { get; set; } = true;
	}
}
