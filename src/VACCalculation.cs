/*
 * Fills the ADSK specification parameters for every duct, duct insulation and duct fitting in the
 * whole document, then reports which families lack those parameters. Execute first sets a fixed
 * 0.8 mm wall thickness on ducts and fittings. It then runs the SetADSK_Name, SetADSK_Count and
 * Features helpers in one transaction, merging the type ids each returns into one set. Each type
 * id is then turned into its family name for a warning dialog, or a completion dialog is shown
 * when the set is empty.
 */
using System;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;

namespace Concept
{
    [TransactionAttribute(TransactionMode.Manual)]
    internal class VACCalculation : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;
            View view = doc.ActiveView;
            System.Collections.Generic.HashSet<int> idsWithoutParams = new System.Collections.Generic.HashSet<int>();
            System.Collections.Generic.List<string> errorDucts = new System.Collections.Generic.List<string>();

            // Revit stores lengths in feet internally, so millimetre values are multiplied by this
            // factor: 0.8 × 0.0032808 = 0.00262464 feet.
            double feetPerMillimetre = 0.0032808;

            double ductThickConst = 0.8; // толщина стенок, мм
            double ductThickness = ductThickConst * feetPerMillimetre;

            // These collectors are not tied to a view, so elements across the whole model are
            // processed, not only those in the active view.
            var _ducts = new Autodesk.Revit.DB.FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_DuctCurves).WhereElementIsNotElementType().ToList();
            var _ductsInsul = new Autodesk.Revit.DB.FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_DuctInsulations).WhereElementIsNotElementType().ToList();
            var _ductsFittings = new Autodesk.Revit.DB.FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_DuctFitting).WhereElementIsNotElementType().ToList();

            using (Transaction tran = new Transaction(doc))
            {
                tran.Start("VAC_Calculation");

                //Заполняем параметры толщины стенок воздуховодов
                foreach (Element duct in _ducts)
                {
                    try
                    {
                        // A duct without ADSK_Толщина стенки makes Set throw on null; its type id
                        // is recorded and the loop goes on.
                        duct.LookupParameter("ADSK_Толщина стенки").Set(ductThickness);
                    }
                    catch (NullReferenceException)
                    {
                        idsWithoutParams.Add(duct.GetTypeId().IntegerValue);
                    }
                }

                //Заполняем параметры толщины стенок соединительных деталей воздуховодов
                foreach (Element ductFitting in _ductsFittings)
                {
                    try
                    {
                        ductFitting.LookupParameter("ADSK_Толщина стенки").Set(ductThickness);
                    }
                    catch (NullReferenceException)
                    {
                        idsWithoutParams.Add(ductFitting.GetTypeId().IntegerValue);
                    }
                }

                // Runs after the thickness loops because the names read ADSK_Толщина стенки for
                // their [ADSK_t] text; reversing the order would build names from earlier values.
                SetADSK_Name.DuctsByADSKDesignation(doc, _ducts).ToList().ForEach(it => idsWithoutParams.Add(it));
                SetADSK_Count.DuctsInsulationAsArea(doc, _ductsInsul).ToList().ForEach(it => idsWithoutParams.Add(it));
                SetADSK_Name.DuctsInsulationByADSKDesignation(doc, _ductsInsul).ToList().ForEach(it => idsWithoutParams.Add(it));
                SetADSK_Count.DuctFittings(doc, _ductsFittings).ToList().ForEach(it => idsWithoutParams.Add(it));
                SetADSK_Name.DuctFittingsByADSKDesignation(doc, _ductsFittings).ToList().ForEach(it => idsWithoutParams.Add(it));
                // All helpers write inside this one transaction, so nothing is saved until the
                // Commit below.
                Features.SetStrParamInsulationAsHost(doc, _ductsInsul, "ADSK_Группирование").ToList().ForEach(it => idsWithoutParams.Add(it));

                tran.Commit();
            }

            if (idsWithoutParams.Count != 0)
            {
                foreach (int idWithoutParam in idsWithoutParams)
                {
                    // Each stored int is a type id, so the lookup yields an ElementType; several
                    // types of one family list that family name more than once.
                    ElementType elType = doc.GetElement(new ElementId(idWithoutParam)) as ElementType;
                    string elFamilyName = elType.FamilyName;
                    errorDucts.Add(elFamilyName);
                }
                string errorDuctsStr = string.Join(Environment.NewLine, errorDucts);
                TaskDialog dialog = Features.CreateTaskDialog(
                    mainInstruction: "Спецификация MEP",
                    mainContent: "Добавьте необходимые ADSK_Параметры следующим семействам:",
                    footer: errorDuctsStr,
                    commonButtons: TaskDialogIcon.TaskDialogIconWarning
                );
                dialog.Show();
            }
            else
            {
                // errorDucts is empty on this branch, so the footer is blank.
                string errorDuctsStr = string.Join(Environment.NewLine, errorDucts);
                TaskDialog dialog = Features.CreateTaskDialog(
                    mainInstruction: "Спецификация MEP",
                    mainContent: "Выполнено",
                    footer: errorDuctsStr,
                    commonButtons: TaskDialogIcon.TaskDialogIconNone
                );
                dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Ок");
                dialog.Show();
            }

            return Result.Succeeded;
        }

        public static void Run(UIApplication uiapp)
        {
            Document doc = uiapp.ActiveUIDocument.Document;
        }
    }
}
