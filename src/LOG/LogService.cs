/*
 * Collects log entries for one operation. Next to the list it keeps two running comma-separated
 * strings: every message goes into Text and every element id into Id. All Add overloads funnel
 * into AddCore, which defaults the status to Success when none is given. Show opens a LogView over
 * the collected items only when there is at least one.
 */
using Autodesk.Revit.DB;
using Concept.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Concept.LOG
{
  public class LogService
  {
    public string Id { get; private set; } = "";
    public string Text { get; private set; } = "";

    private readonly List<LogItem> _items = new List<LogItem>();

    private void AddCore(
        string message,
        LogStatus status,
        IEnumerable<ElementId> ids = null)
    {
      _items.Add(new LogItem(message, ids, status));

      // The first message replaces the empty start value and later ones are appended, so "A" then
      // "B" gives "A, B".
      Text = string.IsNullOrEmpty(Text)
          ? message
          : $"{Text}, {message}";

      // A null or empty id set leaves Id unchanged, so no stray separators appear. Otherwise the
      // ids are appended in the same way as messages.
      if (ids != null && ids.Any())
      {
        string idsStr = string.Join(", ", ids.Select(i => i.GetElementIdValue()));
        Id = string.IsNullOrEmpty(Id) ? idsStr : $"{Id}, {idsStr}";
      }
    }

    public void Add(string message) => AddCore(message, LogStatus.Success);

    public void Add(string message, params ElementId[] ids)
        => AddCore(message, LogStatus.Success, ids);

    public void Add(string message, IEnumerable<ElementId> ids)
        => AddCore(message, LogStatus.Success, ids);

    public void Add(string message, LogStatus status)
        => AddCore(message, status);

    public void Add(string message, LogStatus status, params ElementId[] ids)
        => AddCore(message, status, ids);

    public void Add(string message, LogStatus status, IEnumerable<ElementId> ids)
        => AddCore(message, status, ids);

    public void Show()
    {
      // The window is shown without blocking the caller. An empty log opens no window.
      if (_items.Any()) new LogView(_items).Show();
    }
  }
}
