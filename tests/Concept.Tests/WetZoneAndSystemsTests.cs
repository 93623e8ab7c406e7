/*
 * Tests CmdWetZoneCheckCp in silent and interactive modes, plus TurnOffSystem. Room makes a room
 * with area 100 and a box 9 high at height z. Rooms at z 0 and 10 therefore stack directly, one
 * above the other. In silent mode the command only fills Correct and Log. In interactive mode it
 * writes errors to rooms, opens a schedule, or shows a dialog.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using PlanFromApartment.ApartParam;
using Xunit;
using static Concept.Tests.Session;

namespace Concept.Tests
{
    public class WetZoneAndSystemsTests
    {
        private readonly Session _s = new Session();

        private Room Room(string name, double z, string type = FlatParams.LivingTypeFlat)
        {
            // The box runs from z to z + 9, so a room at 10 sits just above a room at 0.
            var room = _s.Doc.Add(new Room { Area = 100, Location = new LocationPoint(P(5, 5, z)) });
            room.SetBox(P(0, 0, z), P(10, 10, z + 9));
            room.AddParameter(BuiltInParameter.ROOM_NAME, name);
            // A null type leaves the room without a room type parameter.
            if (type != null) room.AddParameter(FlatParams.ELVORIARoomTypePN, type);
            // The errors parameter is added with its guid, because the interactive check looks it
            // up by guid.
            room.AddParameter(RoomCalcFunc.ELVORIAErrorsPN, "", guid: RoomCalcFunc.ELVORIAErrorsGuid);
            return room;
        }

        [Fact]
        public void Silent_WetRoomAboveDryRoom_IsLogged_AndNotCorrect()
        {
            var living = Room("Жилая комната", 0);
            // A bathroom above a living room is the case that must be reported.
            Room("Санузел", 10);
            var cmd = new CmdWetZoneCheckCp { SilenceMode = true };

            Assert.Equal(Result.Succeeded, _s.Run(cmd));
            Assert.False(cmd.Correct);
            Assert.Equal(living.Id.ToString(), cmd.Log.Id);
            Assert.Contains("1 помещений", cmd.Log.Text);
            // Silent mode leaves the errors parameter empty.
            Assert.Equal("", living.LookupParameter(RoomCalcFunc.ELVORIAErrorsPN).AsString());
        }

        [Fact]
        public void Silent_KitchenNicheAboveLounge_IsAllowed()
        {
            Room(FlatParams.LoungeRoom, 0);
            // A kitchen niche above a lounge counts as allowed.
            Room(FlatParams.KitchenNicheStr, 10);
            var cmd = new CmdWetZoneCheckCp { SilenceMode = true };

            _s.Run(cmd);

            Assert.True(cmd.Correct);
            Assert.Equal("Всё отлично", cmd.Log.Text);
        }

        [Fact]
        public void Interactive_WritesErrorBelow_AndMakesSchedule()
        {
            var living = Room("Спальня", 0);
            Room("Кухня", 10);

            Assert.Equal(Result.Succeeded, _s.Run(new CmdWetZoneCheckCp()));

            // The dry room below the wet one receives the error text.
            Assert.Equal("Ошибка: " + RoomCalcFunc.WetErrMessage, living.get_Parameter(RoomCalcFunc.ELVORIAErrorsGuid).AsString());
            Assert.Equal(RoomCalcFunc.ScheduleName, _s.Doc.ActiveView.Name);
            Assert.IsType<ViewSchedule>(_s.Doc.ActiveView);
        }

        [Fact]
        public void NoFlatRooms_IsAnswered_InBothModes()
        {
            // The room type "МОП" is not a flat type, so the project counts as having no rooms.
            Room("Кухня", 10, "МОП");
            var silent = new CmdWetZoneCheckCp { SilenceMode = true };

            Assert.Equal(Result.Succeeded, _s.Run(silent));
            Assert.True(silent.Correct);
            Assert.Equal("В проекте нет помещений", silent.Log.Text);
            // Interactive mode returns Cancelled for the same case, while silent mode returns
            // Succeeded.
            Assert.Equal(Result.Cancelled, _s.Run(new CmdWetZoneCheckCp()));
            Assert.Contains("В проекте нет помещений", TaskDialog.Shown.Last());
        }

        [Fact]
        public void RoomsWithoutRoomType_AreReported_InBothModes()
        {
            Room("Санузел", 20, type: null);
            var silent = new CmdWetZoneCheckCp { SilenceMode = true };

            // A room with no type parameter cancels both modes, and the message names that
            // parameter.
            Assert.Equal(Result.Cancelled, _s.Run(silent));
            Assert.False(silent.Correct);
            Assert.Contains(FlatParams.ELVORIARoomTypePN, silent.Log.Text);
            Assert.Equal(Result.Cancelled, _s.Run(new CmdWetZoneCheckCp()));
            Assert.Contains(FlatParams.ELVORIARoomTypePN, TaskDialog.Shown.Last());
        }

        [Fact]
        public void TurnOffSystem_SetsCalculationOfPipeAndDuctSystemsToZero()
        {
            var pipe = _s.Doc.Add(new Element(BuiltInCategory.OST_PipingSystem));
            var pipeParam = pipe.AddParameter(BuiltInParameter.RBS_PIPE_SYSTEM_CALCULATION_PARAM, 3);
            var duct = _s.Doc.Add(new Element(BuiltInCategory.OST_DuctSystem));
            var ductParam = duct.AddParameter(BuiltInParameter.RBS_DUCT_SYSTEM_CALCULATION_PARAM, 1);
            // This duct system has no calculation parameter, yet the message below counts three
            // systems.
            _s.Doc.Add(new Element(BuiltInCategory.OST_DuctSystem));

            Assert.Equal(Result.Succeeded, _s.Run(new TurnOffSystem()));

            // The pipe system was 3 and the duct system 1, and both are set to 0 in one closed
            // transaction.
            Assert.Equal(0, pipeParam.AsInteger());
            Assert.Equal(0, ductParam.AsInteger());
            Assert.False(_s.Doc.IsModifiable);
            Assert.Contains("успешно выключены: 3", TaskDialog.Shown.Single());
        }
    }
}
