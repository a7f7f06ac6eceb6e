/*
 * Adds click-to-sort to a ListView whose View is a GridView, through attached properties. Setting
 * CanUserSortColumns on the ListView hooks header clicks and runs an initial sort once the list is
 * loaded. The per-column properties choose what to sort by and whether a column is sortable.
 * SortDirection both records the current sort and marks the column to sort first. A column with a
 * CustomComparer is sorted through the view's CustomSort. Any other column is sorted through a
 * single SortDescription.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;


namespace Telvatec.Syretia.Ui.InfraConvertWpf.Behavior
{
  public static class SortBehavior
  {
    /// <summary>
    /// Changing this value adds or removes the header click handler on the ListView.
    /// </summary>
    public static readonly DependencyProperty CanUserSortColumnsProperty =
      DependencyProperty.RegisterAttached("CanUserSortColumns", typeof(bool), typeof(SortBehavior),
        new FrameworkPropertyMetadata(OnCanUserSortColumnsChanged));

    /// <summary>
    /// Defaults to true, so every column is sortable unless it opts out.
    /// </summary>
    public static readonly DependencyProperty CanUseSortProperty =
      DependencyProperty.RegisterAttached("CanUseSort", typeof(bool), typeof(SortBehavior),
        new FrameworkPropertyMetadata(true));

    /// <summary>
    /// Null means the column is not the sorted one. At most one column holds a value after any
    /// sort, because the sorting methods clear all others first.
    /// </summary>
    public static readonly DependencyProperty SortDirectionProperty =
      DependencyProperty.RegisterAttached("SortDirection", typeof(ListSortDirection?), typeof(SortBehavior));

    /// <summary>
    /// When set, this path is used instead of the column's DisplayMemberBinding path.
    /// </summary>
    public static readonly DependencyProperty SortExpressionProperty =
      DependencyProperty.RegisterAttached("SortExpression", typeof(string), typeof(SortBehavior));

    /// <summary>
    /// A non-null comparer switches the column to CustomSort-based sorting.
    /// </summary>
    public static readonly DependencyProperty CustomComparerProperty =
      DependencyProperty.RegisterAttached("CustomComparer", typeof(IComparer), typeof(SortBehavior));

    [AttachedPropertyBrowsableForType(typeof(ListView))]
    public static bool GetCanUserSortColumns(ListView element)
    {
      return (bool)element.GetValue(CanUserSortColumnsProperty);
    }

    [AttachedPropertyBrowsableForType(typeof(ListView))]
    public static void SetCanUserSortColumns(ListView element, bool value)
    {
      element.SetValue(CanUserSortColumnsProperty, value);
    }

    [AttachedPropertyBrowsableForType(typeof(GridViewColumn))]
    public static bool GetCanUseSort(GridViewColumn element)
    {
      // A header without a column passes null, which counts as not sortable.
      return (bool)(element?.GetValue(CanUseSortProperty) ?? false);
    }

    [AttachedPropertyBrowsableForType(typeof(GridViewColumn))]
    public static void SetCanUseSort(GridViewColumn element, bool value)
    {
      element.SetValue(CanUseSortProperty, value);
    }

    [AttachedPropertyBrowsableForType(typeof(GridViewColumn))]
    public static ListSortDirection? GetSortDirection(GridViewColumn element)
    {
      return (ListSortDirection?)element.GetValue(SortDirectionProperty);
    }

    [AttachedPropertyBrowsableForType(typeof(GridViewColumn))]
    public static void SetSortDirection(GridViewColumn element, ListSortDirection? value)
    {
      element.SetValue(SortDirectionProperty, value);
    }

    [AttachedPropertyBrowsableForType(typeof(GridViewColumn))]
    public static string GetSortExpression(GridViewColumn element)
    {
      return (string)element.GetValue(SortExpressionProperty);
    }

    [AttachedPropertyBrowsableForType(typeof(GridViewColumn))]
    public static void SetSortExpression(GridViewColumn element, string value)
    {
      element.SetValue(SortExpressionProperty, value);
    }

    [AttachedPropertyBrowsableForType(typeof(GridViewColumn))]
    public static IComparer GetCustomComparer(GridViewColumn element)
    {
      return (IComparer)element.GetValue(CustomComparerProperty);
    }

    [AttachedPropertyBrowsableForType(typeof(GridViewColumn))]
    public static void SetCustomComparer(GridViewColumn element, IComparer value)
    {
      element.SetValue(CustomComparerProperty, value);
    }

    private static void OnCanUserSortColumnsChanged(DependencyObject d,
      DependencyPropertyChangedEventArgs e)
    {
      var listView = (ListView)d;
      var canUserSortColumns = (bool)e.NewValue;

      if (canUserSortColumns)
      {
        // GridViewColumnHeader derives from ButtonBase, so header clicks bubble up to this
        // ListView-level handler.
        listView.AddHandler(ButtonBase.ClickEvent, (RoutedEventHandler)OnColumnHeaderClick);

        // Sorting needs the View and ItemsSource in place, so an unloaded list waits for Loaded.
        if (listView.IsLoaded)
        {
          DoInitialSort(listView);
        }
        else
        {
          listView.Loaded += OnLoaded;
        }
      }
      else
      {
        listView.RemoveHandler(ButtonBase.ClickEvent, (RoutedEventHandler)OnColumnHeaderClick);
      }
    }

    private static void OnLoaded(object sender, RoutedEventArgs e)
    {
      var listView = (ListView)e.Source;
      // Unsubscribing keeps the initial sort to one run per subscription.
      listView.Loaded -= OnLoaded;

      DoInitialSort(listView);
    }

    /// <summary>
    /// Any exception, for example a View that is not a GridView, is swallowed and leaves the list
    /// unsorted.
    /// </summary>
    private static void DoInitialSort(ListView listView)
    {
      try
      {
        var gridView = (GridView)listView.View;
        // The first column with a preset SortDirection is chosen. The direction actually applied
        // comes from DoSort's toggle rules, which is ascending when the view has no sort yet.
        var column = gridView.Columns.FirstOrDefault(c => GetSortDirection(c).HasValue);

        if (column != null)
        {
          DoSort(listView, column);
        }
      }
      catch (Exception)
      {
      }
    }

    private static void OnColumnHeaderClick(object sender, RoutedEventArgs e)
    {
      // Other buttons inside the ListView raise ClickEvent too. The as-cast ignores them.
      var columnHeader = e.OriginalSource as GridViewColumnHeader;

      if ((columnHeader != null) && GetCanUseSort(columnHeader.Column))
      {
        var listView = (ListView)e.Source;

        DoSort(listView, columnHeader.Column);
      }
    }

    private static void DoSort(ListView listView, GridViewColumn column)
    {
      // A custom comparer takes precedence over sorting by property name.
      var customComparer = GetCustomComparer(column);

      if (customComparer != null)
      {
        SortByCustomComparer(listView, column, customComparer);
      }
      else
      {
        SortByPropertyName(listView, column);
      }
    }

    private static void SortByCustomComparer(ListView listView, GridViewColumn column,
      IComparer customComparer)
    {
      // ItemsSource must yield a ListCollectionView, as an IList source does.
      var view = (ListCollectionView)CollectionViewSource.GetDefaultView(listView.ItemsSource);

      var gridView = (GridView)listView.View;
      // Clears every column's SortDirection marker before the clicked column is marked.
      ResetSortDescriptions(gridView);

      var propertyPath = ResolveSortExpression(column);

      // Toggles based on the view's state, not on the clicked column. With no comparer or a
      // reversed one, the next sort is ascending; otherwise it is descending. So if column A is
      // ascending, clicking column B sorts B descending.
      if (view.CustomSort == null)
      {
        view.CustomSort = new PropertyComparer(customComparer, propertyPath);
        SetSortDirection(column, ListSortDirection.Ascending);
      }
      else if (view.CustomSort is ReverseComparer)
      {
        view.CustomSort = new PropertyComparer(customComparer, propertyPath);
        SetSortDirection(column, ListSortDirection.Ascending);
      }
      else
      {
        view.CustomSort =
          new ReverseComparer(new PropertyComparer(customComparer, propertyPath));
        SetSortDirection(column, ListSortDirection.Descending);
      }
    }

    private static void SortByPropertyName(ListView listView, GridViewColumn column)
    {
      var view = (ListCollectionView)CollectionViewSource.GetDefaultView(listView.ItemsSource);

      var propertyName = ResolveSortExpression(column);

      // A null ItemsSource gives a null view. A column with no resolvable path is not sortable
      // here.
      if (propertyName != null && (view != null))
      {
        var currentSortDescriptions = view.SortDescriptions;

        var listSortDirection = ListSortDirection.Ascending;

        if (currentSortDescriptions.Any())
        {
          // The direction flips only when the same property is clicked again. If Name is
          // ascending, clicking Name gives descending, while clicking Age gives ascending.
          if (currentSortDescriptions[0].PropertyName == propertyName)
          {
            listSortDirection = GetSortDirection(column) == ListSortDirection.Ascending
              ? ListSortDirection.Descending
              : ListSortDirection.Ascending;
          }

          // Clearing leaves exactly one SortDescription after the Add below.
          currentSortDescriptions.Clear();
        }

        ResetSortDescriptions((GridView)listView.View);
        currentSortDescriptions.Add(new SortDescription(propertyName, listSortDirection));

        SetSortDirection(column, listSortDirection);
      }
    }

    private static void ResetSortDescriptions(GridView gridView)
    {
      foreach (var column in gridView.Columns.Where(column => GetSortDirection(column).HasValue))
      {
        SetSortDirection(column, null);
      }
    }

    /// <summary>
    ///   Resolves the sort path from the SortPath or DisplayMemberBinding.
    /// </summary>
    /// <param name="column">The column.</param>
    /// <returns>The sort expression.</returns>
    private static string ResolveSortExpression(GridViewColumn column)
    {
      // Returns null for a column with neither a SortExpression nor a Binding as
      // DisplayMemberBinding. A PropertyComparer given that null compares the items themselves.
      var path = GetSortExpression(column);
      if (path != null)
      {
        return path;
      }
      else
      {
        var b = column.DisplayMemberBinding as Binding;
        return b?.Path.Path;
      }
    }

    /// <summary>
    /// Swaps the arguments to invert an order. SortByCustomComparer also checks for this type to
    /// tell that the current sort is descending.
    /// </summary>
    public sealed class ReverseComparer : IComparer
    {
      private readonly IComparer _comparer;

      public ReverseComparer(IComparer comparer)
      {
        _comparer = comparer;
      }

      public int Compare(object x, object y)
      {
        return _comparer.Compare(y, x);
      }
    }
  } // class
}
