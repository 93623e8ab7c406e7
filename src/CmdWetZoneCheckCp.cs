/*
 * Checks a Revit model for wet or kitchen rooms that sit above dry rooms, and records each
 * offending lower room. Execute first selects the rooms with non-zero area whose room-type
 * parameter equals the living-flat value. It takes sample points from each wet or kitchen room
 * through GetPointsFromRoom, shifts them down by downXyz and asks the document which room lies
 * there. GetWetResult then decides whether that upper/lower name pair is allowed. In silent mode
 * the findings only go to Log and Correct; otherwise one transaction strips the wet marker from
 * every room's errors parameter, writes it onto the offending rooms, and an errors schedule is
 * then created.
 */
namespace Concept
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using ApartmentParameters;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Autodesk.Revit.UI;
    using Concept.Extensions;
    using PlanFromApartment.ApartParam;
    using TaskDialog = Autodesk.Revit.UI.TaskDialog;

    /// <summary>
    /// Класс, реализующий команду проверки расположения мокрых помещений над жилыми
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdWetZoneCheckCp : CmdBaseClass, IExternalCommand
    {
        private static Guid ApartmentIndexGuid = new Guid("a2985e5c-b28e-416a-acf6-7ab7e4ee6d86");
        private static StringBuilder log = new StringBuilder();

        /// <summary>
        /// Returns three probe points from the element's model bounding box (null view): its max
        /// corner, its min corner and their midpoint. For a box from (0,0,10) to (2,1,13) the
        /// points are (2,1,13), (0,0,10) and (1,0.5,11.5).
        /// </summary>
        private static List<XYZ> GetFurniturePoints(Element elem)
        {
            var rotation = (elem as FamilyInstance).FacingOrientation;
            var bbox = elem.get_BoundingBox(null);
            var min = bbox.Min;
            var max = bbox.Max;
            var center = (max + min) / 2;

            return new List<XYZ> { max, min, center };
        }

        /// <summary>
        /// Substrings looked for in a furniture element's family-and-type name by
        /// CheckUnderFurniture; both sides are lowercased, and one match is enough to select the
        /// element.
        /// </summary>
        private static List<string> KitchenEquipment = new List<string>
            {
                "Мойка",
                "Плита",
                "Стиральная",
                "Холодильник",
            };

        /// <summary>
        /// Returns true when the upper room name over the lower one is allowed, and false for a
        /// violation. The kitchen-niche-over-lounge pair is tested first, so it stays allowed even
        /// if those names also appear in the later lists. Wet over dry and kitchen over dry are the
        /// two rejected cases; every other pair passes, including names found in no list.
        /// </summary>
        private bool GetWetResult(string upName, string downName)
        {
            if (upName == FlatParams.KitchenNicheStr && downName == FlatParams.LoungeRoom)
            {
                return true;
            }
            else if (FlatParams.WetRoomNames.Contains(upName) && FlatParams.DryRoomNames.Contains(downName))
            {
                return false;
            }
            else if (FlatParams.KitchenRoomNames.Contains(upName) && FlatParams.DryRoomNames.Contains(downName))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var uiApp = commandData.Application;
            var uidoc = uiApp.ActiveUIDocument;
            var app = uiApp.Application;
            var doc = uidoc.Document;
            string mName = GetType().Name;
            this.Description = "В модели исключено расположение мокрых помещений над жилыми";
            var barrierNames = new HashSet<string>();
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            // Without the room-type parameter no room can be sorted, so it is reported like the
            // errors parameter below.
            if (new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Rooms).Any(r => r.LookupParameter(FlatParams.ELVORIARoomTypePN) == null))
            {
                if (SilenceMode)
                {
                    Log.Add($"У категории помещений нет параметра \"{FlatParams.ELVORIARoomTypePN}\"");
                }
                else
                {
                    TaskDialog.Show("Ошибка", $"У категории помещений нет параметра \"{FlatParams.ELVORIARoomTypePN}\"");
                }

                return Result.Cancelled;
            }
            // Rooms with zero area, such as rooms that are not placed or not enclosed, are
            // dropped. The check above guarantees that LookupParameter returns a parameter here,
            // so AsString can be called on it.
            var rooms = collector.OfCategory(BuiltInCategory.OST_Rooms).ToElements().Where(r => ((Room)r).Area != 0).Where(r => r.LookupParameter(FlatParams.ELVORIARoomTypePN).AsString() == FlatParams.LivingTypeFlat).ToList();
            // When no rooms match, silent mode treats the model as correct and succeeds, while
            // interactive mode cancels.
            if (rooms == null || rooms.Count < 1)
            {
                if (SilenceMode)
                {
                    Log.Add("В проекте нет помещений");
                    Correct = true;
                    return Result.Succeeded;
                }
                else
                {
                    TaskDialog.Show("Ошибка", "В проекте нет помещений");
                    return Result.Cancelled;
                }
            }

            var errorsParamName = "ELVORIA_Ошибки";
            // Only the first selected room is tested, so this check stands for the whole category;
            // rooms that still lack the parameter are skipped in the writing loops below.
            var roomErrorsParam = rooms.First().LookupParameter(RoomCalcFunc.ELVORIAErrorsPN);
            if (roomErrorsParam == null)
            {
                if (SilenceMode)
                {
                    Log.Add($"У категории помещений нет параметра \"{errorsParamName}\"");
                }
                else
                {
                    TaskDialog.Show("Ошибка", $"У категории помещений нет параметра \"{RoomCalcFunc.ELVORIAErrorsPN}\"");
                }

                return Result.Cancelled;
            }

            if (!SilenceMode)
            {
                TaskDialog.Show("Проверка мокрых зон", $"Будет проверено {rooms.Count} помещений{Environment.NewLine}По результатам проверки будет создана спецификация");
            }

            var errorsLists = new List<List<Room>>();
            var resultRooms = new List<Element>();
            // When true, a dialog is shown for each skipped room name and for each list of probe
            // points.
            var showMessages = false;

            foreach (Room room in rooms)
            {
                var roomName = room.get_Parameter(BuiltInParameter.ROOM_NAME).AsString();
                // Only wet or kitchen rooms are probed; any other room can only appear as a room
                // below.
                var isWetOrKitchenRoom = FlatParams.WetRoomNames.Contains(roomName) || FlatParams.KitchenRoomNames.Contains(roomName);
                if (!isWetOrKitchenRoom)
                {
                    if (showMessages)
                        TaskDialog.Show("123", roomName);
                    continue;
                }

                List<XYZ> upperPoints = GetPointsFromRoom(room);

                if (showMessages)
                {
                    TaskDialog.Show(roomName, string.Join(Environment.NewLine, upperPoints));
                }

                // The list starts with the upper room, so a count above one means at least one
                // offending room below was found.
                var roomsInErrorList = new List<Room>
                {
                    room
                };

                foreach (XYZ point in upperPoints)
                {
                    // For an upper point at (10, 5, 30) the probe is at (10, 5, 23). A null result
                    // means no room volume contains that point, so the point adds nothing.
                    Room roomBelow = doc.GetRoomAtPoint(point + downXyz);
                    if (roomBelow == null)
                    {
                        continue;
                    }

                    string roomBelowName = roomBelow.get_Parameter(BuiltInParameter.ROOM_NAME).AsString();
                    // A true result means the pair is allowed, so this room below is not recorded.
                    if (GetWetResult(roomName, roomBelowName))
                    {
                        continue;
                    }

                    // Membership is tested by element id value, so a room below that is reached
                    // from several points, or from several upper rooms, is added only once.
                    if (!roomsInErrorList.Select(r => r.Id.GetElementIdValue()).Contains(roomBelow.Id.GetElementIdValue()))
                    {
                        roomsInErrorList.Add(roomBelow);
                    }

                    if (!resultRooms.Select(r => r.Id.GetElementIdValue()).Contains(roomBelow.Id.GetElementIdValue()))
                    {
                        resultRooms.Add(roomBelow);
                    }

                    if (roomsInErrorList.Count > 1)
                    {
                        errorsLists.Add(roomsInErrorList);
                    }
                }
            }

            // In silent mode nothing is written to the model: offending rooms go to Log with their
            // ids, and Correct is set to true only when none were found.
            if (SilenceMode)
            {
                if (resultRooms.Count > 0)
                {
                    Log.Add($"{resultRooms.Count} помещений находятся по мокрыми помещениями", resultRooms.Select(it => it.Id));
                    return Result.Succeeded;
                }

                Log.Add("Всё отлично");
                Correct = true;
                return Result.Succeeded;
            }

            // Rebuilds the list from distinct id values with fresh GetElement lookups; duplicates
            // were already blocked above, so the count does not change.
            resultRooms = resultRooms.Select(e => e.Id.GetElementIdValue()).Distinct().Select(e => doc.GetElement(new ElementId(e))).ToList();
            StringBuilder result = new StringBuilder();

            var docRooms = new FilteredElementCollector(doc);
            // Every room in the document is cleaned, not only the selected living-flat rooms, so
            // wet markers left on any room are removed before new ones are written.
            List<Element> docRoomsElements = docRooms.OfCategory(BuiltInCategory.OST_Rooms).ToList();

            var schedMessage = new StringBuilder();
            // Clearing runs before writing in this one transaction, so markers written below are
            // not stripped in the same run. If an exception prevents Commit, disposing the
            // transaction rolls back both steps together.
            using (var t = new Transaction(doc, "Запись сообщения о мокрых помещениях"))
            {
                var correctCnt = 0;
                t.Start();
                var docErrorsRooms = new StringBuilder();

                foreach (Element room in docRoomsElements)
                {
                    var errorsParam = room.LookupParameter(RoomCalcFunc.ELVORIAErrorsPN);
                    if (errorsParam == null || !errorsParam.HasValue)
                        continue;
                    var oldError = errorsParam.AsString();
                    // Once the wet marker and the "Ошибка:" prefix are stripped, fewer than three
                    // remaining characters means no other error is stored, so the field is
                    // emptied. For example, "Ошибка: ELVORIA_Мокрое;" leaves " " and is cleared.
                    oldError = oldError.Replace("ELVORIA_Мокрое;", "");
                    oldError = oldError.Replace("Ошибка:", "");
                    if (oldError.Length < 3)
                    {
                        errorsParam.Set("");
                        continue;
                    }

                    // A field that still holds other errors keeps its prefix and loses only the
                    // trimmed WetErrMessage text; docErrorsRooms collects each new and old value.
                    var newError = errorsParam.AsString().Replace(RoomCalcFunc.WetErrMessage.Trim(), "");
                    docErrorsRooms.Append($"{newError} ! {errorsParam.AsString()}{Environment.NewLine}");
                    errorsParam.Set(newError);
                    correctCnt++;
                }

                var resultRoomsErrors = resultRooms.Select(e => e.Id.GetElementIdValue()).Distinct().Select(id => doc.GetElement(new ElementId(id))).ToList();
                foreach (Element resultRoomWithErrors in resultRooms)
                {
                    // Here the errors parameter is read by its shared-parameter GUID rather than
                    // by name, and rooms without it are skipped.
                    var errorsParam = resultRoomWithErrors.get_Parameter(RoomCalcFunc.ELVORIAErrorsGuid);
                    if (errorsParam == null)
                        continue;
                    var oldError = "";
                    if (errorsParam.HasValue)
                    {
                        oldError = errorsParam.AsString();
                    }

                    result.Append("1");
                    var newError = "";
                    // A field that already starts with the error prefix gets WetErrMessage
                    // appended after a space. Any other content, including an empty field, is
                    // replaced by the prefix followed by the message.
                    if (oldError.Contains("Ошибка:"))
                    {
                        newError = $"{oldError} {RoomCalcFunc.WetErrMessage}";
                    }
                    else
                    {
                        newError = $"Ошибка: {RoomCalcFunc.WetErrMessage}";
                    }

                    result.Append("2");
                    // A value that trims down to the bare prefix is stored as an empty string.
                    errorsParam.Set(newError.Trim() == "Ошибка:" ? "" : newError);
                    result.Append($"{newError}{Environment.NewLine}");
                }

                t.Commit();
            }

            // The errors schedule is created, and the warning shown, only when at least one
            // offending room was found.
            if (resultRooms.Count > 0)
            {
                RoomCalcFunc.CreateScheduleWithErrors(doc, uiApp);
                Common.TaskDialogErr("Внимаение", $"{resultRooms.Count} помещений находятся по мокрыми помещениями{Environment.NewLine}Посмотреите специфкацию \"!ELVORIA_Помещения с ошибками\" и исправьте ошибки проектирования");
            }
            else
            {
                Common.TaskDialogOk("Готово", "Помещений под мокрыми не найдено. ");
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Collects the distinct dry rooms that lie below kitchen equipment. Each furniture element
        /// that matches KitchenEquipment is probed at its three GetFurniturePoints, each shifted by
        /// downXyz. A room found there is kept only if its name is in DryRoomNames, and duplicates
        /// are removed by element id value.
        /// </summary>
        private static List<Element> CheckUnderFurniture(Document doc)
        {
            var docRoomsCache = new List<Element>();
            List<Element> baseFurnitures = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_Furniture)
                .ToElements()
                .Where(fm => KitchenEquipment.Select(n => n.ToLower()).Any(t => fm.get_Parameter(BuiltInParameter.SYMBOL_FAMILY_AND_TYPE_NAMES_PARAM).AsValueString().ToLower().Contains(t)))
                .ToList();

            foreach (var baseFurniture in baseFurnitures)
            {
                List<Room> roomsUnderFurniture = new List<Room>();
                var furniturePoints = GetFurniturePoints(baseFurniture);

                foreach (var point in furniturePoints)
                {
                    Room roomBelow = doc.GetRoomAtPoint(point + downXyz);
                    if (roomBelow != null)
                    {
                        string roomName = roomBelow.get_Parameter(BuiltInParameter.ROOM_NAME).AsString();
                        if (FlatParams.DryRoomNames.Contains(roomName))
                        {
                            if (!docRoomsCache.Select(r => r.Id.GetElementIdValue()).Contains(roomBelow.Id.GetElementIdValue()))
                            {
                                docRoomsCache.Add(roomBelow);
                            }
                        }
                    }
                }
            }

            return docRoomsCache;
        }

        /// <summary>
        /// Gathers the probe points for a room: its location point when it has one, then the start
        /// point of each segment in the first boundary loop only, so any further loops add nothing.
        /// A room with one loop of four segments yields five points. A room without boundaries
        /// yields at most its location point.
        /// </summary>
        public static List<XYZ> GetPointsFromRoom(Room room)
        {
            IList<IList<BoundarySegment>> segments = room.GetBoundarySegments(new SpatialElementBoundaryOptions());
            var locationPoint = room.Location as LocationPoint;
            var points = new List<XYZ>();
            if (locationPoint != null)
                points.Add(locationPoint.Point);
            if (segments.Count() != 0)
            {
                IList<BoundarySegment> boundaryFirst = segments.First();
                foreach (var seg in boundaryFirst)
                {
                    points.Add(seg.GetCurve().GetEndPoint(0));
                }
            }

            return points;
        }

        /// <summary>
        /// The downward offset used for every probe, in Revit internal length units (feet): 7 feet
        /// is about 2.13 m. A probe finds a room only if the shifted point falls inside a room
        /// volume on the storey below.
        /// </summary>
        static XYZ downXyz = new XYZ(0, 0, -7);
    }
}
