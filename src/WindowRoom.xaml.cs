/*
 * Lists rooms and levels and offers numbering and sorting. The constructor adds a check box per
 * level and a row per room made of level name, number and name. The renumber button opens
 * LevelViewWind modally with the same room list and list box. The sort button reorders that room
 * list by number and rebuilds the rows.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Concept
{
    public partial class UserWindRoom : Window
    {
        List<Element> rooms;
        List<Level> levels;
        Document doc;
        public UserWindRoom(List<Element> RoomsData, List<Level> LevelsData, Document document)
        {
            InitializeComponent();

            foreach (Level level in LevelsData)
            {
                CheckBox lvlbox = new CheckBox();
                lvlbox.Content = level.Name;
                LevelListBox.Children.Add(lvlbox);
            }

            foreach (Element room in RoomsData)
            {

                // Name and number are read through parameters looked up by these display names.
                string roomName = room.LookupParameter("Имя").AsString();
                string roomNumber = room.LookupParameter("Номер").AsString();
                string roomLevel = (room as Room).Level.Name;
                AllRoomBox.Items.Add(roomLevel + " " + roomNumber + " " + roomName);
            }
            doc = document;
            rooms = RoomsData;
            levels = LevelsData;
        }



        private void AccNum_Click(object sender, RoutedEventArgs e)
        {
            var window = new LevelViewWind(levels, rooms, doc, AllRoomBox);
            window.ShowDialog();
            AllRoomBox.Items.Refresh();
        }
        /// <summary>
        /// Sorts the shared rooms list in place across all levels, so a later renumbering walks the
        /// rooms in this order; a room number that is not numeric makes the comparer throw.
        /// </summary>
        private void RoomSort_Click(object sender, RoutedEventArgs e)
        {
            AllRoomBox.Items.Clear();
            rooms.Sort(new RoomComparerByNum());
            foreach (Element room in rooms)
            {

                string roomName = room.LookupParameter("Имя").AsString();
                string roomNumber = room.LookupParameter("Номер").AsString();
                string roomLevel = (room as Room).Level.Name;
                AllRoomBox.Items.Add(roomLevel + " " + roomNumber + " " + roomName);
            }
        }

    }

}
