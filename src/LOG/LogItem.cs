/*
 * Holds one log entry, made of a message, a status and the element ids it refers to. It derives
 * display values from them for a WPF list: the id text, its visibility, a status glyph and a
 * brush.
 */
using Autodesk.Revit.DB;
using Concept.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Concept.LOG
{
  public class LogItem
  {
    /// <summary>
    /// Never null. The constructor adds the passed ids into this list, so later additions to the
    /// passed sequence are not seen here.
    /// </summary>
    public List<ElementId> ElementIds { get; } = new List<ElementId>();

    public LogItem(
        string message,
        IEnumerable<ElementId> ids = null,
        LogStatus status = LogStatus.Success)
    {
      Message = message;
      Status = status;
      if (ids != null) ElementIds.AddRange(ids);
    }

    public string Message { get; }
    public LogStatus Status { get; }

    /// <summary>
    /// Joins the integer values with a comma and a space, so ids 12 and 34 give "12, 34". An empty
    /// list gives an empty string.
    /// </summary>
    public string IdsString
        => string.Join(", ", ElementIds.Select(i => i.GetElementIdValue()));

    /// <summary>
    /// Entries without ids collapse their id area.
    /// </summary>
    public Visibility IdsVisibility
        => ElementIds?.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Any status outside the three handled here gets an empty glyph, and below it a black brush.
    /// </summary>
    public string StatusIcon
    {
      get
      {
        switch (Status)
        {
          case LogStatus.Success:
            return "✔";
          case LogStatus.Warning:
            return "⚠";
          case LogStatus.Error:
            return "⛔";
          default:
            return "";
        }
      }
    }

    public Brush IconBrush
    {
      get
      {
        switch (Status)
        {
          case LogStatus.Success:
            return Brushes.SeaGreen;
          case LogStatus.Warning:
            return Brushes.Goldenrod;
          case LogStatus.Error:
            return Brushes.OrangeRed;
          default:
            return Brushes.Black;
        }
      }
    }
  }
}
