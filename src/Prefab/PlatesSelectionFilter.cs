using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Concept.Prefab
{
    class PlatesSelectionFilter : ISelectionFilter
    {
        List<string> familyNames = new List<string>();
        public PlatesSelectionFilter(List<string> familyNames)
        {
            this.familyNames = familyNames;
        }
        public bool AllowElement(Element elem)
        {
            // Matches by family name, so every type of a listed family passes; an element that is
            // not a family instance never does.
            bool allow = familyNames.Contains((elem as FamilyInstance)?.Symbol.FamilyName);
            return allow;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            // References are never filtered; only whole elements are checked.
            return true;
        }
    }
}
