/*
 * Window holding a list of levels and three checks wired to its buttons: level names, closely
 * spaced levels, and levels matched to floor slabs. Each check either writes to the shared
 * LogService and clears Correct on failure, which is silent mode, or shows a task dialog. It then
 * closes the window, so one instance runs one check. Every handler treats the elements in _levels
 * as Level and looks up slabs and ids in doc.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Concept.Extensions;
using Concept.LOG;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace Concept
{
    public partial class WindowCheckLevels
    {
        /// <summary>
        /// Shown in levelsListBox and cast to Level by the checks, so every entry must be a Level.
        /// </summary>
        private List<Element> _levels;
        private Document doc;
        LogService Log;
        bool SilenceMod;
        /// <summary>
        /// Starts as a copy of the caller's flag; LevelsManagerCmd reads it back after a silent run.
        /// The names check, which runs first, sets it and every failed check after it clears it,
        /// so it stays true only when all three checks pass.
        /// </summary>
        internal bool Correct;

        public WindowCheckLevels(List<Element> levels, Document document, bool silenceMod, LogService log, bool correct)
        {
            InitializeComponent();
            _levels = levels;
            doc = document;
            Log = log;
            SilenceMod = silenceMod;
            Correct = correct;

            levelsListBox.ItemsSource = _levels;
        }

        public void ShowWrongNames_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The naming rule lives in Features.CheckFloorsNames. It returns element ids, which
            // are turned back into elements here to get their names.
            var levelsMistakes = Features.CheckFloorsNames(_levels).ToList();
            List<Element> mistakeLevels = new List<Element>();
            foreach(ElementId e1 in levelsMistakes)
            {
                mistakeLevels.Add(doc.GetElement(e1));
            }
            // A placeholder dialog that every branch either replaces before it is shown or never
            // shows in silent mode.
            var dialog = new TaskDialog("Проверка наименования уровней");
            if (mistakeLevels.Count != 0)
            {
                // Names are joined one per line for the dialog or log text.
                string mistakes = string.Join(Environment.NewLine, mistakeLevels.Select(it => it.Name));
                if (SilenceMod)
                {
                    Log.Add("Неверное наименование (или высота отличается от высоты в наименовании) у следующих этажей: " + mistakes);
                    Correct = false;
                }
                else 
                {
                    dialog = Features.CreateTaskDialog("Проверка наименования уровней", "Неверное наименование (или высота отличается от высоты в наименовании) у следующих этажей:", mistakes, TaskDialogIcon.TaskDialogIconInformation);
                }
            }
            else
            {
                if (SilenceMod) 
                {
                    Log.Add("Все уровни наименованы по стандарту");
                    Correct = true;
                }
                else
                {
                    dialog = Features.CreateTaskDialog("Проверка наименования уровней", "Все уровни наименованы по стандарту", "", TaskDialogIcon.TaskDialogIconNone);
                }
            }

            if (!SilenceMod)
            {
                dialog.Show();
            }
            Close();
        }

        public void CheckDoubledLevels_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            List<int> doubledLevels = new List<int>();
            List<Element> resultList = new List<Element>();
            // Only neighbouring entries are compared, so close levels are found only when they are
            // adjacent in _levels, as in a list sorted by elevation. A list of zero or one level
            // runs no pair and passes.
            for (int i = 0; i < _levels.Count - 1; i++)
            {
                Element el = _levels[i];
                // A level already flagged as the upper member of the previous pair is skipped as
                // the lower member of the next pair. For levels at 0, 1500 and 3000 mm, the pair 0
                // and 1500 flags both, and the pair 1500 and 3000 is not tested.
                if (doubledLevels.Contains(el.Id.GetElementIdValue()))
                {
                    continue;
                }

                Element elNext = _levels[i+1];
                // Elevations are compared in millimetres after conversion from feet.
                double el1 = Features.ConvertFeetToMillimetres((el as Level).Elevation);
                double el2 = Features.ConvertFeetToMillimetres((elNext as Level).Elevation);
                double diff = el2 - el1;
                // Any gap under 2060 mm flags both levels. For example, levels at 3000 and 4500 mm
                // differ by 1500 and are flagged. A negative difference, where the upper entry is
                // lower, also counts.
                if (diff < 2060)
                {
                    // Ids are kept as their integer values, and the Contains checks keep each
                    // level listed once.
                    if (!doubledLevels.Contains(el.Id.GetElementIdValue())) doubledLevels.Add(el.Id.GetElementIdValue());
                    if (!doubledLevels.Contains(elNext.Id.GetElementIdValue())) doubledLevels.Add(elNext.Id.GetElementIdValue());
                }
            }
            doubledLevels = doubledLevels.Distinct().ToList();
            foreach(int id in doubledLevels)
            {
                // Each stored integer is turned back into an ElementId to fetch the level for its
                // name.
                resultList.Add(doc.GetElement(new ElementId(id)));
            }

            var dialog = new TaskDialog("Дублирование уровней");
            if( resultList.Count != 0)
            {
                string levels = string.Join(Environment.NewLine, resultList.Select(i => i.Name));
                if (SilenceMod)
                {
                    Log.Add("Проверьте следующие уровни на дублирование: " + levels);
                    Correct = false;
                }
                else
                {
                    dialog = Features.CreateTaskDialog("Дублирование уровней", "Проверьте следующие уровни на дублирование:", levels, TaskDialogIcon.TaskDialogIconWarning);
                    dialog.Show();
                }

            }
            else
            {
                if (SilenceMod) 
                {
                    // A pass in silent mode leaves Correct as it was, so an earlier failure is
                    // kept.
                    Log.Add("В проекте отсутствует дублирование уровней");
                }
                else
                {
                    dialog = Features.CreateTaskDialog("Дублирование уровней", "В проекте отсутствует дублирование уровней", "", TaskDialogIcon.TaskDialogIconNone);
                    dialog.Show();
                }
            }
            
            Close();
        }

        public void CheckLevelAndFloors(object sender, System.Windows.RoutedEventArgs e)
        {
            List<Element> floors = new List<Element>();
            List<Element> genericModelSlabs = new List<Element>();
            List<Element> floorsNeeded = new List<Element>();
            List<Element> levelsMistakes = new List<Element>();
            // Allowed slab offsets above their level in millimetres. A slab qualifies only when
            // its converted offset equals one of these values exactly.
            List<int> steps = new List<int>() { 100, 180, 200, 220, 250, 300, 400, 500, 800, 900, 990, 1000 };
            var dialog = new TaskDialog("Уровни по плитам");

            // Floors and generic models qualify by name only when the name contains "плита".
            floors = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Floors).WhereElementIsNotElementType()
                .Where(it => it.Name.Contains("плита")).ToList();
            genericModelSlabs = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_GenericModel).WhereElementIsNotElementType()
                .Where(it => it.Name.Contains("плита")).ToList();

            // Only Floors-category elements are counted here, so a model whose slabs are all
            // generic models still stops at this point.
            if(floors.Count == 0)
            {
                if (SilenceMod) 
                {
                    Log.Add("В проекте не найдены плиты");
                    Correct = false;
                }
                else
                {
                    dialog = Features.CreateTaskDialog("Уровни по плитам", "В проекте не найдены плиты", "", TaskDialogIcon.TaskDialogIconWarning);
                    dialog.Show();
                }
                Close();
                return;
            }

            foreach(var el in floors)
            {
                // The computed area in square feet is divided by 10.764 to give roughly square
                // metres. For example, 1238 sq ft gives about 115 m², the minimum.
                double area = el.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble() / 10.764;
                int floorElevation = Features.ConvertFeetToMillimetres(el.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).AsDouble());
                // The non-short-circuit & evaluates both conditions. Both must hold: an offset in
                // the step list and an area of at least 115.
                if(steps.Contains(floorElevation) & area >= 115)
                {
                    floorsNeeded.Add(el);
                }
            }
            foreach(var el in genericModelSlabs)
            {
                // A generic model without these parameters reads as 0 and does not qualify.
                double area = (el.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED)?.AsDouble() ?? 0) / 10.764;
                // Generic models take their offset from the roof level offset parameter instead of
                // the floor height parameter.
                int floorElevation = Features.ConvertFeetToMillimetres(el.get_Parameter(BuiltInParameter.ROOF_LEVEL_OFFSET_PARAM)?.AsDouble() ?? 0);
                if(steps.Contains(floorElevation) & area >= 115)
                {
                    floorsNeeded.Add(el);
                }
            }

            // Slabs exist but none meets the offset and area rule; the same message as for no
            // slabs is reported.
            if(floorsNeeded.Count == 0)
            {
                if (SilenceMod)
                {
                    Log.Add("В проекте не найдены плиты");
                    Correct = false;
                }
                else
                {
                    dialog = Features.CreateTaskDialog("Уровни по плитам", "В проекте не найдены плиты", "", TaskDialogIcon.TaskDialogIconWarning);
                    dialog.Show();
                }
                
                Close();
                return;
            }

            // Each level's elevation in millimetres must equal the sketch height of at least one
            // qualifying slab. For example, a level at 3000 mm passes only if some slab's sketch
            // height converts to 3000. The list of slab heights is rebuilt for every level.
            foreach(Level level in _levels)
            {
                int levelElevation = Features.ConvertFeetToMillimetres(level.Elevation);
                List<int> slabElevations = floorsNeeded.Select(it => Features.ConvertFeetToMillimetres(it.get_Parameter(BuiltInParameter.SKETCH_HEIGHT_PARAM).AsDouble())).ToList();
                if (!slabElevations.Contains(levelElevation))
                {
                    levelsMistakes.Add(level);
                }
            }

            if(levelsMistakes.Count != 0)
            {
                string mistakes = string.Join(Environment.NewLine, levelsMistakes.Select(i => i.Name));
                if (SilenceMod)
                {
                    Log.Add("Уровни по которым не было найдено плит или они расположены неверно: " + mistakes);
                    Correct = false;
                }
                else
                {
                    dialog = Features.CreateTaskDialog("Уровни по плитам", "Уровни по которым не было найдено плит или они расположены неверно:", mistakes, TaskDialogIcon.TaskDialogIconWarning);
                    dialog.Show();
                }
            }
            else
            {
                if (SilenceMod) 
                {
                    Log.Add("Все уровни в проекте размещены по плитам");
                }
                else
                {
                    dialog = Features.CreateTaskDialog("Уровни по плитам", "Все уровни в проекте размещены по плитам", "", TaskDialogIcon.TaskDialogIconNone);
                    dialog.Show();
                }
            }
            

            Close();
            
        }
    }
}
