/*
 * Lets the user rectangle-select wall and floor panels and turns each panel into a Revit assembly
 * of the framing, generic model and structural column elements whose geometry intersects it.
 * Execute fills the shared static fields (selection, family names, category filter) and opens a
 * modeless window bound to an external event, so Run must only be called after Execute has set
 * them. Run closes the window and takes the selection. It then gets solids from
 * Features.GetSolidsFromElements and, for each solid, creates an assembly in one transaction and
 * renames its type in a second. It ends by showing how many assemblies were created.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Concept.Prefab;

namespace Concept
{
    [TransactionAttribute(TransactionMode.Manual)]
    internal class CreateAssemblyFromPlate : IExternalCommand
    {
        // Объяение глобальных переменных
        private static AssemblyManagerWindow window;
        /// <summary>
        /// Panels picked in the latest Run; replaced on every pick.
        /// </summary>
        private static List<Element> plates;
        /// <summary>
        /// Ids of the elements intersecting the current panel solid, rebuilt for each solid and
        /// passed straight to AssemblyInstance.Create.
        /// </summary>
        private static List<ElementId> subElementIds;
        /// <summary>
        /// Family names the rectangle selection accepts, handed to PlatesSelectionFilter in Run.
        /// </summary>
        private static List<string> familyNames = new List<string>();
        /// <summary>
        /// Built in Execute and applied in Run, so only framing, generic model and column elements
        /// can join an assembly.
        /// </summary>
        private static LogicalOrFilter orFilters;
        private static ElementId assemblyCatId;
        private static PlatesSelectionFilter plateSelector;
        private static Selection selection;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Переход к основным сущностям Revit
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;
            View view = doc.ActiveView;
            // Kept in a static field because Run later picks with it, after this call has
            // returned.
            selection = uidoc.Selection;

            // Добавление названий семейств, которые в фильтре выбора
            familyNames.Add("Плита ненапряженная");
            familyNames.Add("Плита преднапряженная");
            familyNames.Add("Стена наружная");
            familyNames.Add("Стена ненесущая");
            familyNames.Add("Стена несущая");
            familyNames.Add("Стена несущая ЛЛУ");
            familyNames.Add("Стена подвала");

            // Собираем фильтры категорий
            List<ElementFilter> filters = new List<ElementFilter>();
            ElementCategoryFilter framingFilter = new ElementCategoryFilter(BuiltInCategory.OST_StructuralFraming);
            ElementCategoryFilter genericModelFilter = new ElementCategoryFilter(BuiltInCategory.OST_GenericModel);
            ElementCategoryFilter columnsFilter = new ElementCategoryFilter(BuiltInCategory.OST_StructuralColumns);
            filters.Add(framingFilter);
            filters.Add(genericModelFilter);
            filters.Add(columnsFilter);
            orFilters = new LogicalOrFilter(filters);

            HandlerCreateAssemblyPlates handler = new HandlerCreateAssemblyPlates();
            ExternalEvent exEvent = ExternalEvent.Create(handler);
            // The window gets the handler and its event; Revit runs the handler's work later in an
            // API context, after Execute has returned.
            window = new AssemblyManagerWindow(handler, exEvent);

            // Show, not ShowDialog, keeps the window modeless, so Execute returns Succeeded at
            // once while the window stays open.
            window.Show();

            return Result.Succeeded;
        }

        public static void Run(UIApplication uiapp)
        {
            Document doc = uiapp.ActiveUIDocument.Document;
            List<AssemblyInstance> assemblies = new List<AssemblyInstance>();
            plateSelector = new PlatesSelectionFilter(familyNames);

            // Закрытие окна плагина на время выбора плиты
            window.Close();

            // Выбор плит, солиды созданные для поиска семейств плит
            try
            {
                // On cancel the message is shown and no assembly is created.
                plates = selection.PickElementsByRectangle(plateSelector, "Выделите плиты стен и перекрытий, ESC() для отмены действия").ToList();
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                System.Windows.MessageBox.Show("Произошла ошибка выбора плиты");
                return;
            }

            // Each solid returned here drives one assembly attempt.
            List<Solid> solids = Features.GetSolidsFromElements(plates);
            foreach (Solid panel in solids)
            {
                ElementIntersectsSolidFilter overlapsPanelFilter = new ElementIntersectsSolidFilter(panel);
                // Takes instances, not types, that pass both the category filter and the
                // intersection test; for example, a solid touching two columns and one beam gives
                // three ids.
                subElementIds = new FilteredElementCollector(doc)
                    .WherePasses(orFilters)
                    .WherePasses(overlapsPanelFilter)
                    .WhereElementIsNotElementType()
                    .Select(it => it.Id).ToList();

                // Для создания сборки используется категория несущего каркаса, ее ID захардкожен
                int myCatInt = (int) BuiltInCategory.OST_StructuralFraming;
                // Passed as the naming category of the new assembly; it does not limit which
                // elements the assembly may hold.
                assemblyCatId = new ElementId(myCatInt);

                // Вещь, которая создает собираки в документе
                using (Transaction tran = new Transaction(doc))
                {
                    tran.Start("Create assembles");
                    AssemblyInstance newAi;
                    try
                    {
                        // Revit throws ArgumentException here, for example for an empty id list or
                        // ids that cannot form an assembly; such solids are skipped.
                        newAi = AssemblyInstance.Create(doc, subElementIds, assemblyCatId);
                        assemblies.Add(newAi);
                    }
                    catch (Autodesk.Revit.Exceptions.ArgumentException)
                    {
                        // Leaving the using block disposes the transaction before Commit, so Revit
                        // rolls the creation back and the loop moves to the next solid.
                        continue;
                    }

                    // Creation is committed before the rename, so a failed rename cannot undo the
                    // assembly.
                    tran.Commit();
                    tran.Start("Rename assembles");
                    try
                    {
                        ElementType type = doc.GetElement(newAi.GetTypeId()) as ElementType;
                        // Appending the type's own id keeps each new type name unique; for
                        // example, id 345678 gives "НОВАЯ СБОРКА 345678".
                        type.Name = "НОВАЯ СБОРКА " + type.Id.ToString();
                    }
                    catch (System.Exception er)
                    {
                        System.Windows.MessageBox.Show(er.Message.ToString());
                        // Stops the whole loop after the first failed rename. The rename
                        // transaction is rolled back on dispose, and the remaining solids get no
                        // assembly.
                        break;
                    }
                    tran.Commit();
                }
            }

            // The count includes every assembly created before a stop, including one whose rename
            // failed.
            TaskDialog dialog = Features.CreateTaskDialog(
                mainInstruction: "Создание сборок",
                mainContent: $"Было создано сборок: {assemblies.Count()} шт.",
                footer: "",
                commonButtons: TaskDialogIcon.TaskDialogIconNone
            );
            dialog.Show();
        }
    }
}
