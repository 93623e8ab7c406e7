using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Concept
{
    [Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
    class RoomComparerByNum : IComparer<Element>
    {
        /// <summary>
        /// Compares room numbers as numbers after turning dots into commas, read with the comma as
        /// the decimal separator whatever the current culture; a number that does not parse throws.
        /// </summary>
        public int Compare(Element x, Element y)
        {
            if (System.Convert.ToDouble((x as Room).Number.Replace(".", ","), CultureInfo.GetCultureInfo("ru-RU")) > System.Convert.ToDouble((y as Room).Number.Replace(".", ","), CultureInfo.GetCultureInfo("ru-RU")))
                return 1;
            if (System.Convert.ToDouble((x as Room).Number.Replace(".", ","), CultureInfo.GetCultureInfo("ru-RU")) < System.Convert.ToDouble((y as Room).Number.Replace(".", ","), CultureInfo.GetCultureInfo("ru-RU")))
                return -1;
            else
                return 0;
        }
    }
}
