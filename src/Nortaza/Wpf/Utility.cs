/*
 * Helpers for WPF: one runs an action on a dispatcher's thread, and the others read or set the
 * height or width of the grid row or column that holds an element.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Nortaza.Wpf
{
    public static class Utility
    {
        public static void PassToUIThread(this Dispatcher dispatcher, Action actionToExecute)
        {
            // On the dispatcher's own thread the action runs at once. From any other thread,
            // Invoke runs it on the dispatcher's thread and blocks the caller until it returns.
            if (!dispatcher.CheckAccess())
                dispatcher.Invoke(actionToExecute);
            else
                actionToExecute();
        }

        public static void SetGridRowHeight(Grid grid, UIElement element, GridLength height)
        {
            // Grid.GetRow gives 0 when the element sets no row, so such an element maps to the
            // first row. An index that RowDefinitions does not cover throws.
            int row = Grid.GetRow(element);
            grid.RowDefinitions[row].Height = height;
        }

        public static void SetGridColWidth(Grid grid, UIElement element, GridLength width)
        {
            // Works the same way as the row helpers, with Grid.GetColumn and ColumnDefinitions.
            int col = Grid.GetColumn(element);
            grid.ColumnDefinitions[col].Width = width;
        }

        public static GridLength GetGridRowHeight(Grid grid, UIElement element)
        {
            int row = Grid.GetRow(element);
            return grid.RowDefinitions[row].Height;
        }

        public static GridLength GetGridColWidth(Grid grid, UIElement element)
        {
            int col = Grid.GetColumn(element);
            return grid.ColumnDefinitions[col].Width;
        }
    }
}
