/*
 * Gathers every room in the document and the distinct levels they sit on. Rooms are grouped by
 * level name, and each group is sorted numerically by room number. The groups are then joined into
 * one list. Levels come back in the order their first room was met.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Concept
{
    class WorkClass
    {
        public static Tuple<List<Element>, List<Level>> GetAllRooms(Document doc)
        {
            List<Element> rooms = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_Rooms)
                .WhereElementIsNotElementType()
                .ToList();

            List<Level> allLevels = new List<Level>();
            List<string> allName = new List<string>();
            List<Element> organizedRooms = new List<Element>();
            Dictionary<string,List<Element>> levelToRooms = new Dictionary<string, List<Element>>();
            foreach (Element rs in rooms)
            {
                
                Element level = doc.GetElement(rs.LevelId);
                string levelName = level.Name;
                if (levelToRooms.ContainsKey(levelName))
                {
                    levelToRooms[levelName].Add(rs);
                }
                else
                {
                    List<Element> rms = new List<Element> { rs };
                    levelToRooms[levelName] = rms;
                }

                // Levels are kept unique by name, so two levels sharing a name appear once.
                if (!allName.Contains(levelName))
                {
                    allLevels.Add(level as Level);
                    allName.Add(levelName);
                }
            }

            // Groups follow the dictionary's key order; within each group, rooms run in ascending
            // number, so numbers 2 and 1.5 on one level come out as 1.5, 2.
            foreach(string levelName in levelToRooms.Keys)
            {
                List<Element> roomsInLevel = levelToRooms[levelName].ToList();
                roomsInLevel.Sort(new RoomComparerByNum());
                foreach(Element room in roomsInLevel)
                {
                   organizedRooms.Add(room);
                }
            }
            return Tuple.Create(organizedRooms, allLevels);
        }



        
        
    }
}
