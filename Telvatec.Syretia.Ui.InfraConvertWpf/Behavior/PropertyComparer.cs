/*
 * Compares two objects by the value found at a dotted property path on each. Both values are then
 * handed to an inner comparer.
 */
using System;
using System.Collections;
using System.Reflection;


namespace Telvatec.Syretia.Ui.InfraConvertWpf.Behavior
{
  internal class PropertyComparer : IComparer
  {
    private readonly IComparer _comparer;

    private readonly string _propertyPath;

    public PropertyComparer(IComparer comparer, string propertyPath)
    {
      _comparer = comparer;
      _propertyPath = propertyPath;
    }

    public int Compare(object x, object y)
    {
      // Both operands are replaced by their path values before delegating. For a path
      // "Owner.Name", the inner comparer sees x.Owner.Name and y.Owner.Name.
      x = GetDeepPropertyValue(x, _propertyPath);
      y = GetDeepPropertyValue(y, _propertyPath);
      return _comparer.Compare(x, y);
    }

    /// <summary>
    ///   Gets the deep property value.
    /// </summary>
    /// <param name="instance">The instance.</param>
    /// <param name="path">The path.</param>
    /// <returns>The value</returns>
    public object GetDeepPropertyValue(object instance, string path)
    {
      if (path == null)
        path = string.Empty;

      // A null path becomes "", which splits into [""]. No property has that name, so the item
      // itself is compared.
      var fields = path.Split('.');
      // A null instance throws here.
      Type type = instance.GetType();

      foreach (string f in fields)
      {
        // Lookup uses the declared PropertyType of the previous step. Segments with no matching
        // public property are skipped, and the current value is kept.
        PropertyInfo pInfo = type.GetProperty(f);

        if (pInfo != null)
        {
          instance = pInfo.GetValue(instance, null);
          type = pInfo.PropertyType;
        }
      }
      return instance;
    }
  }
}
