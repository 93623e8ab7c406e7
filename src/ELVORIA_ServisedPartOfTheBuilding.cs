/*
 * Fills a text parameter on the model's MEP elements from the name of each element's workset. All
 * placed instances of seventeen MEP-related categories are gathered. Inside one transaction, each
 * element that has the target parameter gets a value chosen by the first keyword found in its
 * workset name. Elements lacking the parameter are only recorded by category. At the end the user
 * sees either those category names or the number of collected elements, and then the transaction
 * commits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Concept.Helpers;

namespace Concept
{
    /// <summary>
    /// Manual mode is what allows Execute to open and commit its own Transaction below.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ELVORIA_ServisedPartOfTheBuilding : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;

            List<ElementFilter> categories = new List<ElementFilter>();                                                   //Список всех категорий
            categories.Add(new ElementCategoryFilter(BuiltInCategory.OST_ElectricalEquipment));
            categories.Add(new ElementCategoryFilter(BuiltInCategory.OST_Conduit));
            categories.Add(new ElementCategoryFilter(BuiltInCategory.OST_SecurityDevices));
            categories.Add(new ElementCategoryFilter(BuiltInCategory.OST_ConduitFitting));
            categories.Add(new ElementCategoryFilter(BuiltInCategory.OST_LightingDevices));
            categories.Add(new ElementCategoryFilter(BuiltInCategory.OST_DataDevices));
            categories.Add(new ElementCategoryFilter(BuiltInCategory.OST_FlexPipeCurves));
            categories.Add(new ElementCategoryFilter(BuiltInCategory.OST_MechanicalEquipment));
            categories.Add(new ElementCategoryFilter(BuiltInCategory.OST_ElectricalFixtures));
            categories.Add(new ElementCategoryFilter(BuiltInCategory.OST_CommunicationDevices));
            categories.Add(new ElementCategoryFilter(BuiltInCategory.OST_NurseCallDevices));
            categories.Add(new ElementCategoryFilter(BuiltInCategory.OST_FireAlarmDevices));
            categories.Add(new ElementCategoryFilter(BuiltInCategory.OST_LightingFixtures));
            categories.Add(new ElementCategoryFilter(BuiltInCategory.OST_PipeCurves));
            categories.Add(new ElementCategoryFilter(BuiltInCategory.OST_PipeFitting));
            categories.Add(new ElementCategoryFilter(BuiltInCategory.OST_DuctCurves));
            categories.Add(new ElementCategoryFilter(BuiltInCategory.OST_DuctFitting));

            // Combining the category filters with OR lets one collector pass an element of any
            // listed category; WhereElementIsNotElementType then drops family types so only placed
            // instances are processed.
            LogicalOrFilter elementCategory = new LogicalOrFilter(categories);
            List<Element> mepElements = new FilteredElementCollector(doc)
                                        .WherePasses(elementCategory).WhereElementIsNotElementType().ToList();


            // Holds one category name per element that lacks the target parameter, so the same
            // name repeats; duplicates are removed only when the message is built.
            List<string> NoParametr = new List<string>();

            using (Transaction trans = new Transaction(doc))
            {
                // All Set calls in the loop happen inside this single transaction, so they are
                // saved together at Commit.
                trans.Start("Change ELVORIA_Param");

                for (int i = 0; i < mepElements.Count; i++)
                {
                    // LookupParameter returns null when the element has no parameter by that name;
                    // such elements are not written to, and their category is recorded instead.
                    if (mepElements[i].LookupParameter("ELVORIA_Обслуживаемая часть здания") != null)
                    {
                        // The workset is read as the display string of the parameter named Рабочий
                        // набор and is then matched by substring.
                        string worksetName = mepElements[i].LookupParameter("Рабочий набор").AsValueString();
                        // The checks run in this order and the first match wins: a workset named
                        // Жилье_МОП contains both Жилье and МОП and gets Жилье. Each branch writes
                        // its keyword, except ИТП, which writes the longer text.
                        if (worksetName.Contains("Жилье"))
                        {
                            mepElements[i].LookupParameter("ELVORIA_Обслуживаемая часть здания").Set("Жилье");
                        }
                        else if (worksetName.Contains("Ритейл"))
                        {
                            mepElements[i].LookupParameter("ELVORIA_Обслуживаемая часть здания").Set("Ритейл");
                        }
                        else if (worksetName.Contains("МОП"))
                        {
                            mepElements[i].LookupParameter("ELVORIA_Обслуживаемая часть здания").Set("МОП");
                        }

                        else if (worksetName.Contains("Паркинг"))
                        {
                            mepElements[i].LookupParameter("ELVORIA_Обслуживаемая часть здания").Set("Паркинг");
                        }
                        else if (worksetName.Contains("НасоснаяХП"))
                        {
                            mepElements[i].LookupParameter("ELVORIA_Обслуживаемая часть здания").Set("НасоснаяХП");
                        }
                        else if (worksetName.Contains("НасоснаяПТ"))
                        {
                            mepElements[i].LookupParameter("ELVORIA_Обслуживаемая часть здания").Set("НасоснаяПТ");
                        }
                        else if (worksetName.Contains("Электрощитовая"))
                        {
                            mepElements[i].LookupParameter("ELVORIA_Обслуживаемая часть здания").Set("Электрощитовая");
                        }
                        else if (worksetName.Contains("Кладовая"))
                        {
                            mepElements[i].LookupParameter("ELVORIA_Обслуживаемая часть здания").Set("Кладовая");
                        }
                        else if (worksetName.Contains("ИТП"))
                        {
                            mepElements[i].LookupParameter("ELVORIA_Обслуживаемая часть здания").Set("Индивидуальный тепловой пункт");
                        }
                        else if (worksetName.Contains("УКУТ"))
                        {
                            mepElements[i].LookupParameter("ELVORIA_Обслуживаемая часть здания").Set("УКУТ");
                        }
                        else if (worksetName.Contains("Венткамера"))
                        {
                            mepElements[i].LookupParameter("ELVORIA_Обслуживаемая часть здания").Set("Венткамера");
                        }
                        else
                        {
                            // When no keyword matches, the value is set to an empty string, so a
                            // value from an earlier run is cleared rather than left behind.
                            mepElements[i].LookupParameter("ELVORIA_Обслуживаемая часть здания").Set("");
                        }



                    }

                    else
                    {
                        NoParametr.Add(mepElements[i].Category.Name);
                    }

                }
                // The dialog appears before Commit, but the commit happens either way, so values
                // written to elements that do have the parameter are kept even when some
                // categories are reported as missing it.
                if (NoParametr.Count != 0)
                {
                    var distinctCat = NoParametr.Distinct();
                    var allCat = string.Join(Environment.NewLine, distinctCat);
                    TaskDialog.Show("Нет ELVORIA параметра", "Добавьте ELVORIA параметр следующим категориям:" + Environment.NewLine + allCat);
                }
                else
                {
                    // The count covers every collected element, including those whose value was
                    // set to an empty string.
                    var elemsCount = mepElements.Count.ToString();
                    TaskDialog.Show("Количество элементов", elemsCount);
                }
                trans.Commit();
            }

            return Result.Succeeded;
        }


    }
}
