/*
 * Runs a model check that builds parameter filters from the levels and a shared parameter read off
 * a wall, then opens 3D views carrying those filters. Execute gathers a fixed list of model
 * categories, finds the parameter "ADSK_Этаж" on the first wall instance, and passes it with all
 * levels, sorted by name, to Features.CreateNotContainsFiltersByParameter. A null result ends the
 * command early as a success; otherwise Features.CreateViews3DWithFilters receives the filters
 * plus a second category list. Any exception becomes Result.Failed, and the inherited SilenceMode
 * flag decides whether a log is sent and an error window shown.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Concept.LOG;
using View = Autodesk.Revit.DB.View;

namespace Concept
{
    [Transaction(TransactionMode.Manual)]
    class CheckAdskFloorConcept : CmdBaseClass, IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var uidoc = commandData.Application.ActiveUIDocument;
            var doc = uidoc.Document;
            View docActiveView = doc.ActiveView;

            // Label passed to KLogger.SendLog on both the success and the failure path, so both
            // reports carry the same name.
            string loggerCheckList = "Чек-лист BIM_Проверка привязок элементов к уровню";
            try
            {
                // Categories handed to the filter builder; secondCategories, holding only lines,
                // goes separately to the view builder.
                List<ElementId> categories = new List<ElementId>
                {
                    new ElementId(BuiltInCategory.OST_Doors),
                    new ElementId(BuiltInCategory.OST_Windows),
                    new ElementId(BuiltInCategory.OST_Walls),
                    new ElementId(BuiltInCategory.OST_Entourage),
                    new ElementId(BuiltInCategory.OST_Floors),
                    new ElementId(BuiltInCategory.OST_Ceilings),
                    new ElementId(BuiltInCategory.OST_Roofs),
                    new ElementId(BuiltInCategory.OST_Furniture),
                    new ElementId(BuiltInCategory.OST_Columns),
                    new ElementId(BuiltInCategory.OST_Stairs),
                    new ElementId(BuiltInCategory.OST_CurtainWallMullions),
                    new ElementId(BuiltInCategory.OST_CurtainWallPanels),
                    new ElementId(BuiltInCategory.OST_Parking),
                    new ElementId(BuiltInCategory.OST_PlumbingFixtures),
                    new ElementId(BuiltInCategory.OST_MechanicalEquipment),
                    new ElementId(BuiltInCategory.OST_Casework),
                    new ElementId(BuiltInCategory.OST_FurnitureSystems),
                    new ElementId(BuiltInCategory.OST_StairsRailing),
                    new ElementId(BuiltInCategory.OST_ElectricalEquipment),
                    new ElementId(BuiltInCategory.OST_GenericModel),
                    new ElementId(BuiltInCategory.OST_Planting),
                    new ElementId(BuiltInCategory.OST_StructuralColumns),
                    new ElementId(BuiltInCategory.OST_StructuralFraming),
                    new ElementId(BuiltInCategory.OST_SpecialityEquipment),
                    new ElementId(BuiltInCategory.OST_DuctTerminal),
                    new ElementId(BuiltInCategory.OST_PipeCurves),
                    new ElementId(BuiltInCategory.OST_PipeFitting),
                    new ElementId(BuiltInCategory.OST_Topography),
                    new ElementId(BuiltInCategory.OST_LightingFixtures),
                    new ElementId(BuiltInCategory.OST_StructuralFoundation),
                }; var secondCategories = new List<ElementId>
                {
                    new ElementId(BuiltInCategory.OST_Lines)
                };
                // The parameter is taken from the first wall instance, so the model needs at least
                // one wall: with none, FirstOrDefault returns null and LookupParameter throws,
                // which the catch turns into Result.Failed.
                var nameOFParameter =
                    new FilteredElementCollector(doc)
                   .OfCategory(BuiltInCategory.OST_Walls)
                   .WhereElementIsNotElementType()
                   .FirstOrDefault().LookupParameter("ADSK_Этаж");


                // Sorted by name with the default string comparer, so a level named "Level 10"
                // comes before "Level 2".
                var levels = new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_Levels)
                    .WhereElementIsNotElementType().OrderBy(it => it.Name).ToList();

                var filters = Features.CreateNotContainsFiltersByParameter(uidoc, categories, nameOFParameter, levels);

                // A null filter set still counts as success and is logged as passed.
                if (filters == null)
                {
                    if(!SilenceMode)Concept.Helpers.KLogger.SendLog(loggerCheckList, doc, true);
                    
                    return Result.Succeeded;
                }

               Features.CreateViews3DWithFilters(uidoc, filters, secondCategories);
                if(!SilenceMode)Helpers.KLogger.SendLog(loggerCheckList, doc, true);

                return Result.Succeeded;
            }
            catch (Exception e)
            {
                // Outside silent mode the failure is logged and the exception message shown; in
                // silent mode the command only returns Failed.
                if (!SilenceMode)
                {
                    var logWnd = new Views.LogWnd(e.Message);
                    Helpers.KLogger.SendLog(loggerCheckList, doc, false);
                    logWnd.Show();
                }
                return Result.Failed;
            }
        }
    }
}
