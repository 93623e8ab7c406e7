/*
 * Reads an ElementId's integer value for use in display strings.
 */
using Autodesk.Revit.DB;

namespace Concept.Extensions
{
  internal static class ElementIdExtensions
  {
    public static int GetElementIdValue(this ElementId id)
      => id.IntegerValue;
  }
}
