// Stand-in for DevExpress's WPF grid (DevExpress.Xpf.Grid): only the members this program calls.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// Shows the rows of ItemsSource, a list or a DataTable, in a WPF DataGrid: a column for each
    /// GridColumn, or columns made from the data where none are given.
    /// </summary>
    public class GridControl : ContentControl
    {
        readonly DataGrid grid = new DataGrid { IsReadOnly = true, SelectionMode = DataGridSelectionMode.Single };
        TableView view;

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(object), typeof(GridControl), new PropertyMetadata(null, (d, e) =>
                ((GridControl)d).grid.ItemsSource = e.NewValue is DataTable table ? table.DefaultView : (IEnumerable)e.NewValue));

        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(
            "SelectedItems", typeof(IList), typeof(GridControl));

        public GridControl()
        {
            Content = grid;
            Columns.CollectionChanged += (s, e) =>
            {
                grid.AutoGenerateColumns = false;
                foreach (GridColumn column in e.NewItems)
                {
                    grid.Columns.Add(new DataGridTextColumn
                    {
                        Header = column.Header ?? column.FieldName,
                        Binding = new System.Windows.Data.Binding(column.FieldName)
                    });
                }
            };
            // The bound list is kept equal to the rows the user has selected.
            grid.SelectionChanged += (s, e) =>
            {
                if (SelectedItems == null)
                    return;
                SelectedItems.Clear();
                foreach (object item in grid.SelectedItems)
                    SelectedItems.Add(item);
            };
            grid.MouseDoubleClick += (s, e) =>
            {
                if (view != null && ItemsControl.ContainerFromElement(grid, e.OriginalSource as DependencyObject) is DataGridRow)
                {
                    // The press is used up by the double-click, as the real grid does, so it goes no further up.
                    e.Handled = true;
                    view.RaiseRowDoubleClick(new RowDoubleClickEventArgs());
                }
            };
            CommandManager.AddPreviewExecutedHandler(grid, (s, e) =>
            {
                if (e.Command == ApplicationCommands.Copy)
                    CopyingToClipboard?.Invoke(this, new CopyingToClipboardEventArgs());
            });
        }

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public IList SelectedItems
        {
            get { return (IList)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        public ObservableCollection<GridColumn> Columns { get; } = new ObservableCollection<GridColumn>();

        /// <summary>
        /// Row lets the user select several rows; without it one row is selected at a time.
        /// </summary>
        public GridSelectionMode SelectionMode
        {
            get { return grid.SelectionMode == DataGridSelectionMode.Extended ? GridSelectionMode.Row : GridSelectionMode.None; }
            set { grid.SelectionMode = value == GridSelectionMode.Row ? DataGridSelectionMode.Extended : DataGridSelectionMode.Single; }
        }

        public TableView View
        {
            get { return view; }
            set
            {
                view = value;
                if (view.AutoWidth)
                    grid.ColumnWidth = new DataGridLength(1, DataGridLengthUnitType.Star);
            }
        }

        /// <summary>
        /// Raised before the selected rows are copied.
        /// </summary>
        public event CopyingToClipboardEventHandler CopyingToClipboard;
    }

    /// <summary>
    /// A tree list shows its rows as a flat table here.
    /// </summary>
    public class TreeListControl : GridControl
    {
    }

    public enum GridSelectionMode
    {
        None,
        Row
    }

    public class GridColumn : DependencyObject
    {
        public string FieldName { get; set; }
        public object Header { get; set; }
    }

    /// <summary>
    /// How the grid shows its rows: AutoWidth shares the width among the columns.
    /// </summary>
    public class TableView : DependencyObject
    {
        public bool AutoWidth { get; set; }

        /// <summary>
        /// Raised when a row is double-clicked.
        /// </summary>
        public event RowDoubleClickEventHandler RowDoubleClick;

        internal void RaiseRowDoubleClick(RowDoubleClickEventArgs e)
        {
            RowDoubleClick?.Invoke(this, e);
        }
    }

    public class TreeListView : TableView
    {
    }

    public delegate void RowDoubleClickEventHandler(object sender, RowDoubleClickEventArgs e);

    public class RowDoubleClickEventArgs : EventArgs
    {
    }

    public delegate void CopyingToClipboardEventHandler(object sender, CopyingToClipboardEventArgs e);

    public class CopyingToClipboardEventArgs : EventArgs
    {
    }
}
