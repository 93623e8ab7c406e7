/*
 * Lets the user lay round ducts along electrical circuit paths. Execute first collects data into
 * static fields: the document's electrical systems, its round duct types, a duct system type and a
 * level. It then builds a modeless window with one check box per system and a list of duct types,
 * and returns at once. Run later reads the window's choices against those same static fields, so
 * Execute must have run first. Inside one transaction, Run creates one duct per segment of each
 * chosen circuit path.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Document = Autodesk.Revit.DB.Document;

namespace Concept
{
    [TransactionAttribute(TransactionMode.Manual)]
    [RegenerationAttribute(RegenerationOption.Manual)]
    public class DuctByChains : IExternalCommand
    {
        static WindowDuctByChain window;
        static List<Element> electricalSystems;
        static List<Element> selectedSystems;
        static Element selectedDuct;
        static List<Element> ductTypes;
        static Element hvacSystem;
        static Element selectedLevel;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;
            Autodesk.Revit.DB.View activeView = doc.ActiveView;


            electricalSystems = new FilteredElementCollector(doc)
            .OfClass(typeof(ElectricalSystem))
            .WhereElementIsNotElementType()
            .ToList();


            // Keeps only duct types whose shape name is Round; these become the list box items, so
            // only a round type can be picked.
            ductTypes = new FilteredElementCollector(doc)
            .OfClass(typeof(DuctType))
            .WhereElementIsElementType()
            .Where(it => (it as MEPCurveType).Shape.ToString() == "Round")
            .ToList();

            // Takes the first duct system type and the first level found; every duct Run creates
            // uses these two, with no user choice.
            hvacSystem = new FilteredElementCollector(doc)
            .OfCategory(BuiltInCategory.OST_DuctSystem)
            .WhereElementIsElementType()
            .FirstOrDefault();

            selectedLevel = new FilteredElementCollector(doc)
            .OfCategory(BuiltInCategory.OST_Levels)
            .WhereElementIsNotElementType()
            .FirstOrDefault();


            // The window is modeless, so its button does not call the Revit API itself; it raises
            // this external event, and Revit then runs the handler where API calls are allowed.
            HandlerCreateDucts handlerCreateDucts = new HandlerCreateDucts();
            ExternalEvent exEvent = ExternalEvent.Create(handlerCreateDucts);

            window = new WindowDuctByChain(doc, exEvent, handlerCreateDucts);

            // Each check box shows only the system name; Run maps checked boxes back to systems by
            // that name, so systems sharing a name are selected together.
            foreach(Element elSystem in electricalSystems)
            {
                CheckBox checkBox = new CheckBox();
                checkBox.Content = elSystem.Name;
                window.BoxSystems.Children.Add(checkBox);   
            }
          
            window.listBoxDucts.ItemsSource = ductTypes;
            window.listBoxDucts.DisplayMemberPath = "Name";

            window.Show();

            return Result.Succeeded;
        }

        public static void Run(UIApplication uiapp)
        {
            Autodesk.Revit.DB.Document doc = uiapp.ActiveUIDocument.Document;

            string sign = "Марка";

            UIElementCollection v = window.BoxSystems.Children;
            List<string> selectedElectrSystemsName = new List<string>();
            foreach(UIElement ui in v)
            {
                CheckBox checkBoxItem = ui as CheckBox;
                if (checkBoxItem.IsChecked == true)
                {
                    selectedElectrSystemsName.Add(checkBoxItem.Content.ToString());
                }
            }
            selectedSystems = new List<Element>();
            foreach (Element el in electricalSystems)
            {
                if (selectedElectrSystemsName.Contains(el.Name))
                {
                    selectedSystems.Add(el);
                }
            }

            // With nothing selected, SelectedItem is null and reading Name throws
            // NullReferenceException; the catch warns the user and returns before any transaction
            // opens.
            try
            {
                string selectedDuctName = (window.listBoxDucts.SelectedItem as Element).Name.ToString();
                selectedDuct = ductTypes.Where(it => it.Name == selectedDuctName).FirstOrDefault();
            }
            catch (NullReferenceException b)
            {   
                TaskDialog dialog = Features.CreateTaskDialog("Предупреждение", "Не выбран тип воздуховода", "", TaskDialogIcon.TaskDialogIconWarning);
                dialog.Show();
                return;
            }

            using (Transaction tr = new Transaction(doc))
            {
                tr.Start("Create ducts");

                foreach (Element el in selectedSystems)
                {
                    // A path of n points yields n-1 straight ducts, each from one point to the
                    // next; a path with fewer than two points yields none.
                    List<XYZ> circuitPointsList = (el as ElectricalSystem).GetCircuitPath().ToList();
                    List<Element> createdDucts = new List<Element>();
                    for (int i = 0; i < circuitPointsList.Count - 1; i++)
                    {
                        XYZ chainStart = circuitPointsList[i];
                        XYZ chainEnd = circuitPointsList[i + 1];
                        // A failed segment is shown in a dialog and skipped, so the remaining
                        // segments and systems still get ducts and the transaction is still
                        // committed.
                        try
                        {
                            var duct = Duct.Create(doc, hvacSystem.Id, selectedDuct.Id, selectedLevel.Id, chainStart, chainEnd);
                            createdDucts.Add(duct);
                        }
                        catch (Exception b)
                        {
                            TaskDialog.Show("Тест", b.ToString());
                        }

                    }

                    // After all segments of a system exist, each created duct gets a 15 mm
                    // diameter converted to feet, and the parameter named by sign gets the system
                    // name.
                    foreach (Element dct in createdDucts)
                    {
                        dct.get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM).Set(Features.ConvertMillimetresToFeet(15));
                        dct.LookupParameter(sign).Set(el.Name);
                    }
                }
                tr.Commit();
            }

        }
    }
}
