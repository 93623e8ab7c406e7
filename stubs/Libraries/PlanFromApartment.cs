// Stand-in for the outside library PlanFromApartment: its room-name lists, parameter names and GUID, the wet-room
// error text, and the schedule of rooms with errors.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace PlanFromApartment.ApartParam
{
    public static class FlatParams
    {
        public const string ELVORIARoomTypePN = "ELVORIA_Тип помещения";
        public const string LivingTypeFlat = "Квартира";
        public const string KitchenNicheStr = "Кухня-ниша";
        public const string LoungeRoom = "Гостиная";
        public static List<string> WetRoomNames { get; } = new List<string> { "Ванная", "Санузел", "Совмещенный санузел", "Душевая", "Постирочная" };
        public static List<string> KitchenRoomNames { get; } = new List<string> { "Кухня", "Кухня-гостиная", KitchenNicheStr };
        public static List<string> DryRoomNames { get; } = new List<string> { "Жилая комната", "Спальня", LoungeRoom, "Кабинет", "Детская" };
    }

    public static class RoomCalcFunc
    {
        public const string ELVORIAErrorsPN = "ELVORIA_Ошибки";
        public static readonly Guid ELVORIAErrorsGuid = new Guid("4f0c5d2e-8a71-4b39-9c1e-2d6b7a3e5f10");
        public const string WetErrMessage = "ELVORIA_Мокрое;";
        public const string ScheduleName = "!ELVORIA_Помещения с ошибками";

        /// <summary>Makes the room schedule of rooms with errors once, and opens it.</summary>
        public static ViewSchedule CreateScheduleWithErrors(Document doc, UIApplication uiapp)
        {
            var schedule = new FilteredElementCollector(doc).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>().FirstOrDefault(s => s.Name == ScheduleName);
            if (schedule == null)
            {
                using (var t = new Transaction(doc, "Спецификация помещений с ошибками"))
                {
                    t.Start();
                    schedule = ViewSchedule.CreateSchedule(doc, new ElementId(BuiltInCategory.OST_Rooms));
                    schedule.Name = ScheduleName;
                    t.Commit();
                }
            }
            uiapp.ActiveUIDocument.ActiveView = schedule;
            return schedule;
        }
    }
}
