/*
 * Works with the active document of the given UIApplication: lists the names of its project
 * parameters, and writes one text value to a named parameter on every element of the active view.
 * WriteParameter runs inside one transaction, converts the value according to the parameter's
 * storage type, counts successes and failures, shows them in a dialog and then commits.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ApartmentParameters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace Concept.SetParameterElementView
{
    public class ParamSetExecutor
    {
        private readonly UIApplication _uiApp;
        public ParamSetExecutor(UIApplication uiApp) => _uiApp = uiApp;

        public IList<string> GetAllProjectParameters()
        {
            Document doc = _uiApp.ActiveUIDocument.Document;
            List<string> allProjPar = new List<string>();

            BindingMap bindingMap = doc.ParameterBindings;
            DefinitionBindingMapIterator iterator = bindingMap.ForwardIterator();
            iterator.Reset();
            while (iterator.MoveNext())
            {
                if (iterator.Key is Definition definition) allProjPar.Add(definition.Name);
            }

            // Distinct is case-sensitive while sorting is not: names "b", "A", "a" become "A",
            // "a", "b", with equal-ignoring-case names kept in their original order.
            return allProjPar
            .Distinct()
            .OrderBy(s => s, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
        }

        public void WriteParameter(string paramName, string value)
        {
            UIDocument uiDoc = _uiApp.ActiveUIDocument;
            Document doc = uiDoc.Document;

            using (Transaction tx = new Transaction(doc, "Запись параметра"))
            {
                tx.Start();
                List<Element> elements = Features.GetElementsInActiveView(doc);

                int count = 0;
                int  countErr = 0;

                foreach (Element element in elements)
                {
                    try
                    {

                        // LookupParameter returns one match by name; when none exists the element
                        // counts as a failure.
                        Parameter param = element.LookupParameter(paramName);
                        if (param == null) { countErr++; continue; }

                        switch (param.StorageType)
                        {
                            case StorageType.String:
                                // The text is written as is, including an empty string.
                                param.Set(value);
                                break;

                            case StorageType.Double:
                                // Parsed with the current culture, so the decimal separator
                                // follows user settings. The number is in the parameter's display
                                // units and is converted to the internal units Set(double) takes.
                                if (double.TryParse(value, out double d))
                                    param.Set(UnitUtils.ConvertToInternalUnits(d, param.GetUnitTypeId()));
                                else { countErr++; continue; }
                                break;
                            // Integer and ElementId parameters are not written and count as
                            // failures only.
                            default:
                                countErr++; continue;
                        }

                            // Reached only after a break; the bool returned by Set is not checked,
                            // so a Set that returns false still counts here.
                            count++;
                    }
                    catch
                    {
                        // An exception on one element counts as one failure and the loop moves on
                        // to the next.
                        countErr++;
                    }
                }
                // The dialog appears while the transaction is still open; the writes are committed
                // once it is closed.
                Features.CreateTaskDialog(
                        "Запись параметра",
                        $"Обработано элементов: {count}", $"Не удалось обработать: {countErr}",
                        TaskDialogIcon.TaskDialogIconWarning)
                    .Show();
                tx.Commit();
            }
        }
    }
}
