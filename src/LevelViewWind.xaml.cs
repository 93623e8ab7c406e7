/*
 * Numbers rooms level by level from a start value the user types. The window shows one radio
 * button per level. Start_Click groups the rooms by level name and collects the checked levels. In
 * one transaction it then writes a number sequence into each room's number parameter, and
 * afterwards refreshes the list box handed in by the caller. Rooms are numbered in the order they
 * have in the room list given to the constructor.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Concept
{
    /// <summary>
    /// Логика взаимодействия для LevelViewWind.xaml
    /// </summary>
    public partial class LevelViewWind : Window
    {
        List<Level> allLevels;
        List<Element> allRooms;
        Document doc;
        ListBox _allRoomsView;
        public LevelViewWind(List<Level> levels, List<Element> rooms, Document document, ListBox allRoomsView)
        {
            InitializeComponent();
            allLevels = levels;
            allRooms = rooms;
            doc = document;
            _allRoomsView = allRoomsView;
            foreach (Level lvl in allLevels)
            {
                RadioButton radioButton = new RadioButton();
                radioButton.Content = lvl.Name;
                AllLevelsView.Children.Add(radioButton);
            }
        }

        private void Start_Click(object sender, RoutedEventArgs e)
        {
            // Dots become commas before the current-culture parse, so the start value is read with
            // a comma decimal separator.
            Double firstNumber = System.Convert.ToDouble(StartNumberValueView.Text.Replace(".", ","));
            Dictionary<string,List<Element>> levelToRooms = new Dictionary<string, List<Element>>();
            foreach(Room room in allRooms)
            {
                string roomLevelName = room.Level.Name;
                if (levelToRooms.ContainsKey(roomLevelName))
                {
                    levelToRooms[roomLevelName].Add(room);
                }
                else
                {
                    List<Element> rms = new List<Element> { room };
                    levelToRooms[roomLevelName] = rms ;
                }
            }

            UIElementCollection radios = AllLevelsView.Children;
            List<string> selectedLevels = new List<string>();
            foreach (UIElement ui in radios)
            {
                RadioButton checkBoxItem = ui as RadioButton;
                if (checkBoxItem.IsChecked == true)
                {
                    selectedLevels.Add(checkBoxItem.Content.ToString());
                }
            }

            using (Transaction tr = new Transaction(doc))
            {
                tr.Start("Set Number");

                foreach (string selectedLevel in selectedLevels)
                {
                    // A checked level is looked up by name; a level with no rooms in the list has
                    // no key here, and the indexer throws.
                    List<Element> levelRooms = levelToRooms[selectedLevel];
                    for (int i = 0; i < levelRooms.Count(); i++)
                    {
                        Room room = levelRooms[i] as Room;
                        string levelName = room.Level.Name;
                        if (selectedLevels.Contains(levelName))
                        {
                            Double num = firstNumber + i;
                            // The step comes from the fractional part: its digits after the comma
                            // give j, and the step is the fraction divided by j. For a start of
                            // 1.05, the fraction is 0.05, its text is 0,05, j = 5 and the step is
                            // 0.01, giving 1.05, 1.06, 1.07. A start of 2.1 steps by 0.1; a whole
                            // start steps by 1.
                            double num2 = Math.Round(firstNumber - Math.Truncate(firstNumber),3);
                            if(num2 != 0)
                            {
                                string s = num2.ToString();
                                int j = System.Convert.ToInt32(s.Split(',')[1]);
                                double numbers = num2 / j;
                                num = firstNumber + i * numbers;

                            }
                            else
                            {
                                num = firstNumber + i;
                            }
                            // Commas go back to dots so the stored room number uses a dot
                            // separator.
                            room.get_Parameter(BuiltInParameter.ROOM_NUMBER).Set(num.ToString().Replace(",", "."));
                        }
                    }
                }
                tr.Commit();
            }
            _allRoomsView.Items.Refresh();
        }
        
    }
}
