/*
 * Tests the clash manager. They cover ReportParser reading both report layouts from the Data
 * folder, the two isolation services that put a clash pair into one named 3D view of the session
 * document, MainViewModel turning a clash choice into an isolation call and writing edits back to
 * the report, and Logger. Each test gets a new Session, and the constructor adds a 3D
 * ViewFamilyType to its document before anything runs. Reports that a test edits are first copied
 * to the temp folder, and Dispose deletes the copies, so the files under Data are the same for
 * every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Concept.ClashesManager.Core;
using Concept.ClashesManager.Model;
using Concept.ClashesManager.Revit;
using Concept.ClashesManager.ViewModel;
using Xunit;

namespace Concept.Tests
{
    public class ClashManagerTests : IDisposable
    {
        /// <summary>
        /// Session's constructor clears TaskDialog.Shown and ExternalEvent.Pending. Assertions on
        /// dialogs and queued events therefore see only what this test produced.
        /// </summary>
        private readonly Session _s = new Session();
        /// <summary>
        /// Filled by Copy. Dispose deletes each path in it, and File.Delete does not throw when a
        /// file is already gone.
        /// </summary>
        private readonly List<string> _temp = new List<string>();

        public ClashManagerTests()
        {
            _s.Doc.Add(new ViewFamilyType { ViewFamily = ViewFamily.ThreeDimensional });
        }

        public void Dispose() => _temp.ForEach(File.Delete);

        /// <summary>
        /// Resolved against the test run's base directory, so the sample reports are read from a
        /// Data folder next to the test assembly.
        /// </summary>
        private static string Data(string name) =>
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);

        /// <summary>A copy of a report under Data/, deleted after the test.</summary>
        private string Copy(string name)
        {
            // The "N" format gives 32 hex digits with no hyphens. Each copy gets its own name, so
            // the two copies made in one test never collide.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            File.Copy(Data(name), path);
            _temp.Add(path);
            return path;
        }

        /// <summary>
        /// Records each call as "id1|doc1|id2|doc2" so a test can check which pair the view model
        /// sent, and how many times, without any Revit work.
        /// </summary>
        private class RecordingIsolation : IIsolationService
        {
            public readonly List<string> Calls = new List<string>();
            public void Isolate(int id1, string doc1, int id2, string doc2) => Calls.Add($"{id1}|{doc1}|{id2}|{doc2}");
        }

        /// <summary>
        /// Single throws if the isolation code made no view with this name or made more than one.
        /// Every caller therefore also checks that repeated isolations reuse one view.
        /// </summary>
        private View3D ClashView() => _s.Doc.OfType<View3D>().Single(v => v.Name == "ELVORIA_ClashView");

        [Fact]
        public void Parse_NewFormat_GroupsNumberedAcrossTests_StatusComment_OneElementClashSkipped()
        {
            var groups = ReportParser.Parse(Data("clashes-new.xml"));

            Assert.Equal(new[] { "АР-КР", "ОВ" }, groups.Select(g => g.Name));
            Assert.All(groups, g => Assert.Equal("05.03.2024", g.ReportDate));
            var items = groups.SelectMany(g => g.Items).ToList();
            // Index runs 1, 2, 3 over both groups, so numbering continues from one group into the
            // next instead of restarting.
            Assert.Equal(new[] { 1, 2, 3 }, items.Select(i => i.Index));
            // Worked: 2 items in the first group plus 1 in the second gives the 3 indexes above.
            Assert.Equal(new[] { 2, 1 }, groups.Select(g => g.Items.Count));
            Assert.Equal("Конфликт 3", items[2].Name);
            Assert.Equal((101, "Tower", 202, "Tower_KR"), (items[0].ElementId1, items[0].Doc1, items[0].ElementId2, items[0].Doc2));
            Assert.Equal(("Проверено", "ок"), (items[0].Status, items[0].Comment));
            // A clash with no comment reads as an empty string, not null.
            Assert.Equal(("Активно", ""), (items[1].Status, items[1].Comment));
        }

        [Fact]
        public void Parse_OldFormat_IdAttribute_DocumentPathOrPathAfterFileNodes_Date()
        {
            // Single also asserts that the old-format file yields exactly one group.
            var group = ReportParser.Parse(Data("clashes-old.xml")).Single();
            var a = group.Items[0];
            var b = group.Items[1];

            Assert.Equal("Старая", group.Name);
            // The old format gives no report date, so ReportDate is null, while item dates are
            // still read ("5.3.2019", without zero padding).
            Assert.Null(group.ReportDate);
            Assert.Equal(("К-1", 11, "A", 22, "B"), (a.Name, a.ElementId1, a.Doc1, a.ElementId2, a.Doc2));
            Assert.Equal("5.3.2019", a.Date);
            Assert.Equal("Активно", a.Status);
            // No name, no date, a single "Файл" node, an empty DocumentPath.
            Assert.Equal(("Конфликт 2", 33, "C", 44, "D"), (b.Name, b.ElementId1, b.Doc1, b.ElementId2, b.Doc2));
            // A missing item date is an empty string, unlike the null ReportDate of the group.
            Assert.Equal("", b.Date);
        }

        [Fact]
        public void Isolate_TwoHostElements_ThroughExternalEvent_IsolatedInOneClashView()
        {
            // Four host walls: two for each isolation.
            var w = Enumerable.Range(0, 4).Select(_ => _s.Doc.Add(new Wall())).ToList();
            var service = new ExternalEventIsolationService(new IsolateHandler(_s.App));
            var host = _s.Doc.Title;

            // The second document is the host title with ".rvt" added. The dialog list stays empty
            // at the end, so that name did not cause a not-found warning.
            service.Isolate(w[0].Id.IntegerValue, host, w[1].Id.IntegerValue, host + ".rvt");
            // Isolate only queues work. Nothing changes in the model until RunPending runs the
            // queued request, and exactly one is expected here.
            Assert.Equal(1, ExternalEvent.RunPending(_s.App));
            service.Isolate(w[2].Id.IntegerValue, host, w[3].Id.IntegerValue, host);
            ExternalEvent.RunPending(_s.App);

            var view = ClashView();
            Assert.Same(view, _s.Doc.ActiveView);
            // The second pair replaces the first, so only w[2] and w[3] remain isolated in the
            // same view.
            Assert.Equal(new[] { w[2].Id, w[3].Id }, view.IsolatedElementIds.OrderBy(i => i));
            // The document is no longer modifiable, which shows the handler's transaction was
            // closed.
            Assert.False(_s.Doc.IsModifiable);
            Assert.Empty(TaskDialog.Shown);
        }

        [Fact]
        public void Isolate_HostAndLink_OtherLinksHidden_SectionBoxAroundBoth_BothInLinksWarns()
        {
            // Host wall box is (0,0,0) to (10,2,3).
            var hostWall = _s.Doc.Add(new Wall()).SetBox(Session.P(0, 0, 0), Session.P(10, 2, 3));
            var kr = new Document("Tower_KR");
            var krWall = kr.Add(new Wall()).SetBox(Session.P(0, 0, 0), Session.P(2, 2, 2));
            // The link is translated 20 along X, so its wall box (0,0,0)-(2,2,2) becomes
            // (20,0,0)-(22,2,2) in host coordinates.
            var krLink = _s.Doc.Add(new RevitLinkInstance { LinkDocument = kr, Transform = Transform.CreateTranslation(Session.P(20, 0, 0)) });
            var ovLink = _s.Doc.Add(new RevitLinkInstance { LinkDocument = new Document("OV") });
            var iso = new RevitIsolationService(_s.App);

            // The linked document is named by a full path with an extension, yet it is still
            // matched to the link whose document title is "Tower_KR".
            iso.Isolate(krWall.Id.IntegerValue, "C:/m/Tower_KR.rvt", hostWall.Id.IntegerValue, _s.Doc.Title);

            var view = ClashView();
            // For the linked element, the link instance is isolated, not the wall inside it.
            Assert.Equal(new[] { hostWall.Id, krLink.Id }, view.IsolatedElementIds.OrderBy(i => i));
            // The link not involved in the clash is hidden temporarily.
            Assert.Equal(new[] { ovLink.Id }, view.TemporaryHiddenElementIds);
            // The union (0,0,0)-(22,2,3) grown by 10% about its centre.
            Assert.True(view.GetSectionBox().Min.IsAlmostEqualTo(Session.P(-1.1, -0.1, -0.15), 1e-9));
            Assert.True(view.GetSectionBox().Max.IsAlmostEqualTo(Session.P(23.1, 2.1, 3.15), 1e-9));
            Assert.Empty(TaskDialog.Shown);

            // Both document names are links, so only a warning is shown and the previous isolation
            // stays in place.
            iso.Isolate(krWall.Id.IntegerValue, "Tower_KR", 1, "OV");

            Assert.Contains("Оба элемента находятся в связных файлах.", TaskDialog.Shown.Single());
            Assert.Equal(new[] { hostWall.Id, krLink.Id }, view.IsolatedElementIds.OrderBy(i => i));
        }

        [Fact]
        public void Isolate_LinkNamedAfterHost_IsALink_HostPairDropsSectionBox_MissingHostIdWarns()
        {
            var hostWalls = Enumerable.Range(0, 2).Select(_ => _s.Doc.Add(new Wall()).SetBox(Session.P(0, 0, 0), Session.P(1, 1, 1))).ToList();
            // The link's document title starts with the host title. This checks that the name
            // still counts as a link and not as the host.
            var kr = new Document(_s.Doc.Title + "_KR");
            var krWall = kr.Add(new Wall()).SetBox(Session.P(0, 0, 0), Session.P(2, 2, 2));
            var krLink = _s.Doc.Add(new RevitLinkInstance { LinkDocument = kr });
            var iso = new RevitIsolationService(_s.App);

            iso.Isolate(krWall.Id.IntegerValue, kr.Title, hostWalls[0].Id.IntegerValue, _s.Doc.Title);

            var view = ClashView();
            Assert.Equal(new[] { hostWalls[0].Id, krLink.Id }, view.IsolatedElementIds.OrderBy(i => i));
            // A host and link pair gets a section box.
            Assert.True(view.IsSectionBoxActive);

            iso.Isolate(hostWalls[0].Id.IntegerValue, _s.Doc.Title, hostWalls[1].Id.IntegerValue, _s.Doc.Title);

            Assert.Equal(new[] { hostWalls[0].Id, hostWalls[1].Id }, view.IsolatedElementIds.OrderBy(i => i));
            // A pair of two host elements turns the section box off.
            Assert.False(view.IsSectionBoxActive);
            Assert.Empty(TaskDialog.Shown);

            // No host element has id 999999. This is the first dialog of the test, since the list
            // was still empty just before.
            iso.Isolate(krWall.Id.IntegerValue, kr.Title, 999999, _s.Doc.Title);

            Assert.Contains("Связь/элемент не найдены", TaskDialog.Shown.Single());
        }

        [Fact]
        public void ViewModel_ChoosingClash_IsolatesItsPair()
        {
            var iso = new RecordingIsolation();
            var vm = new MainViewModel(iso);
            vm.Load(Data("clashes-new.xml"));

            // The second group holds one clash, whose pair is element 5 in OV and element 6 in
            // Tower.
            vm.SelectedGroup = vm.Groups[1];
            vm.SelectedClash = vm.SelectedGroup.Items[0];
            // Clearing the selection does not call Isolate, so exactly one call is recorded.
            vm.SelectedClash = null;

            Assert.Equal(new[] { "5|OV|6|Tower" }, iso.Calls);
        }

        [Fact]
        public void ViewModel_ChangedStatusAndComment_SavedToReport_OldFormatLeftAsIs()
        {
            // Edits go to a temp copy because setting Status or Comment writes to the loaded file.
            var path = Copy("clashes-new.xml");
            var vm = new MainViewModel(new RecordingIsolation());
            vm.Load(path);

            // There is no save call. Setting the properties alone must change the file that Parse
            // reads back below.
            var second = vm.Groups[0].Items[1];
            second.Status = "Исправлено";
            second.Comment = "перенесено";

            var items = ReportParser.Parse(path).SelectMany(g => g.Items).ToList();
            Assert.Equal(("Исправлено", "перенесено"), (items[1].Status, items[1].Comment));
            // The other clashes keep their values, so only the edited item is rewritten.
            Assert.Equal(("Проверено", "ок"), (items[0].Status, items[0].Comment));
            Assert.Equal(("Активно", ""), (items[2].Status, items[2].Comment));

            var old = Copy("clashes-old.xml");
            // The bytes are compared before and after. Editing an old-format report must leave the
            // file exactly as it was.
            var before = File.ReadAllBytes(old);
            vm.Load(old);
            vm.Groups[0].Items[0].Status = "Исправлено";

            Assert.Equal(before, File.ReadAllBytes(old));
        }

        [Fact]
        public void Logger_Write_AppendsTimeStampedLines()
        {
            var name = "test-" + Guid.NewGuid().ToString("N") + ".txt";
            // Logger.Write takes a bare file name and writes it into the folder of Logger.LogFile.
            var file = Path.Combine(Path.GetDirectoryName(Logger.LogFile), name);
            try
            {
                Logger.Write(name, "первая");
                Logger.Write(name, "вторая");

                var lines = File.ReadAllLines(file);
                Assert.Equal(2, lines.Length);
                // Each line is a "yyyy-MM-dd HH:mm:ss" time stamp, one space, then the text.
                Assert.Matches(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2} первая$", lines[0]);
                Assert.EndsWith(" вторая", lines[1]);
            }
            finally
            {
                // Deleted in finally so a failed assertion leaves no log file behind.
                File.Delete(file);
            }
        }
    }
}
