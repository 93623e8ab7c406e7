/*
 * Shows the two elements of one clash in a dedicated 3D view of the active Revit document. Isolate
 * first finds or creates that view and activates it, then compares both report file names with the
 * host document title. When both elements are in the host it isolates them and drops any section
 * box; when only one is, it finds the matching loaded link, hides the other links, and fits a
 * section box around both elements in host coordinates. Each view change runs in its own committed
 * transaction, and problems are shown to the user and appended to a separate log file.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Concept.ClashesManager.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Concept.ClashesManager.Revit
{
    public class RevitIsolationService : IIsolationService
    {
        /// <summary>
        /// Source of the active UI document on every Isolate call, so the host is whatever document
        /// is active at that moment.
        /// </summary>
        private readonly UIApplication _ui;
        /// <summary>
        /// File name passed to Logger, which appends it inside its own folder, apart from the main
        /// log.
        /// </summary>
        private const string LOG = "iso-log.txt";

        public RevitIsolationService(UIApplication ui) => _ui = ui;

        #region Public API
        public void Isolate(int id1, string doc1, int id2, string doc2)
        {
            var uidoc = _ui.ActiveUIDocument;
            var hostDoc = uidoc.Document;
            // Creating the view needs its own transaction, so this must happen before the
            // isolation transactions start.
            var view = GetOrCreateClashView(uidoc);

            uidoc.ActiveView = view;
            Logger.Write(LOG, $"=== clash ({id1}|{doc1}) + ({id2}|{doc2})");

            // Matches by name containment as SameFile describes, not by full path.
            bool InHost(string f) => SameFile(hostDoc.Title, f);

            if (InHost(doc1) && InHost(doc2))
            {
                Logger.Write(LOG, "Case 1: both in host");
                DoTransaction(hostDoc, "CM – Isolate two host elements",
                              () =>
                              {
                                  // Existing temporary hide/isolate is turned off first so
                                  // elements hidden for a previous clash do not stay hidden.
                                  ResetTempMode(view);
                                  // A section box left by a host + link clash would cut
                                  // these elements away, so it is turned off.
                                  view.IsSectionBoxActive = false;
                                  view.IsolateElementsTemporary(new[]
                                  {
                                      new ElementId(id1), new ElementId(id2)
                                  });
                              });
                // Zooms to the first element only; the second is visible because both are
                // isolated.
                uidoc.ShowElements(new ElementId(id1));
                return;
            }

            // Exactly one side in the host; which one decides how ids and file names are split
            // below.
            if (InHost(doc1) ^ InHost(doc2))  // host + link
            {
                int hostId, linkId;
                string linkFile;
                if (InHost(doc1)) { hostId = id1; linkId = id2; linkFile = doc2; }
                else { hostId = id2; linkId = id1; linkFile = doc1; }

                Logger.Write(LOG, $"Case 2: host id={hostId}, link id={linkId}, file={linkFile}");

                // Fails when no loaded link has a matching title or the matching links lack the
                // element id.
                if (!FindLink(hostDoc, linkId, linkFile, out var linkInst))
                {
                    Warn("Связь/элемент не найдены"); return;
                }

                // Every other link instance in the host is collected to be hidden, leaving only
                // the link that holds the clash element.
                var toHide = new FilteredElementCollector(hostDoc)
                                   .OfClass(typeof(RevitLinkInstance))
                                   .Cast<RevitLinkInstance>()
                                   .Where(li => li.Id != linkInst.Id)
                                   .Select(li => li.Id)
                                   .ToList();

                var hostElem = hostDoc.GetElement(new ElementId(hostId));
                if (hostElem == null)
                {
                    Warn("Связь/элемент не найдены"); return;
                }

                // A null view argument gives the model-space box; the link box is in the link's
                // own coordinates and is moved into host coordinates next.
                var bbHost = hostElem.get_BoundingBox(null);
                var bbLinkOrig = linkInst.GetLinkDocument()
                                         .GetElement(new ElementId(linkId))
                                         .get_BoundingBox(null);
                var bbLink = TransformBoundingBox(bbLinkOrig,
                               linkInst.GetTotalTransform());
                var unified = UnionBoundingBox(bbHost, bbLink);
                // Grows the shared box 10% around its centre: Min (0,0,0) and Max (10,4,2) become
                // Min (-0.5,-0.2,-0.1) and Max (10.5,4.2,2.1).
                var inflated = Inflate(unified, 1.1);

                DoTransaction(hostDoc, "CM – Isolate host + link", () =>
                {
                    ResetTempMode(view);
                    // Isolating the link instance keeps the whole link visible; the section box
                    // then narrows it to the clash area.
                    view.IsolateElementsTemporary(
                        new List<ElementId> { hostElem.Id, linkInst.Id });
                    if (toHide.Any()) view.HideElementsTemporary(toHide);
                    view.CropBoxActive = true;
                    view.CropBoxVisible = false;
                    view.SetSectionBox(inflated);
                });

                uidoc.ShowElements(hostElem);
                return;
            }

            // Reached when neither file name matches the host title, including the case of both
            // elements in links.
            Warn("Оба элемента находятся в связных файлах.");
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Prefers the active view if it is 3D, otherwise the first non-template orthographic 3D
        /// view; First throws when there is none.
        /// </summary>
        private static View3D Get3D(Document doc) =>
            (doc.ActiveView as View3D) ??
            new FilteredElementCollector(doc)
                .OfClass(typeof(View3D))
                .Cast<View3D>()
                .First(v => !v.IsTemplate && !v.IsPerspective);

        private static void DoTransaction(Document doc, string name, Action body)
        {
            using (var t = new Transaction(doc, name))
            {
                t.Start();
                body();
                // If body throws, Commit is skipped and the using block disposes the transaction
                // unfinished.
                t.Commit();           // без Rollback для изоляции!
            }
        }

        private static void ResetTempMode(View3D v)
        {
            // Disabling is only attempted when a temporary hide/isolate mode is actually active.
            if (v.IsTemporaryHideIsolateActive())
            {
                v.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
            }
        }

        private bool FindLink(Document host, int id, string file,
                              out RevitLinkInstance link)
        {
            link = null;
            foreach (RevitLinkInstance inst in
                     new FilteredElementCollector(host)
                     .OfClass(typeof(RevitLinkInstance))
                     .Cast<RevitLinkInstance>())
            {
                // Unloaded links return no document and are skipped.
                Document ldoc = inst.GetLinkDocument();
                if (ldoc == null) continue;
                if (!SameFile(ldoc.Title, file)) continue;
                if (ldoc.GetElement(new ElementId(id)) == null) continue;
                // The first instance that passes all three checks wins, even when one link file is
                // placed several times.
                link = inst; return true;
            }
            return false;
        }

        private static BoundingBoxXYZ Inflate(BoundingBoxXYZ bb, double k)
        {
            // Scales about the centre, so k = 1 returns the same extents and values below 1 shrink
            // the box.
            var c = (bb.Min + bb.Max) * 0.5;
            var half = (bb.Max - bb.Min) * 0.5 * k;
            return new BoundingBoxXYZ
            {
                Min = c - half,
                Max = c + half,
                Enabled = true
            };
        }

        /// <summary>
        /// Трансформирует все 8 углов bb через t, возвращает минимальный и максимальный для осей X,Y,Z.
        /// </summary>
        private static BoundingBoxXYZ TransformBoundingBox(BoundingBoxXYZ bb, Transform t)
        {
            // 8 углов исходного BB
            var pts = new[] {
        bb.Min,
        bb.Max,
        new XYZ(bb.Min.X, bb.Min.Y, bb.Max.Z),
        new XYZ(bb.Min.X, bb.Max.Y, bb.Min.Z),
        new XYZ(bb.Max.X, bb.Min.Y, bb.Min.Z),
        new XYZ(bb.Min.X, bb.Max.Y, bb.Max.Z),
        new XYZ(bb.Max.X, bb.Min.Y, bb.Max.Z),
        new XYZ(bb.Max.X, bb.Max.Y, bb.Min.Z)
    }.Select(p => t.OfPoint(p)).ToArray();

            // All eight corners are needed because a rotated transform can move extremes away from
            // the original Min and Max; the min and max over them give an axis-aligned box in host
            // coordinates.
            var minX = pts.Min(p => p.X);
            var minY = pts.Min(p => p.Y);
            var minZ = pts.Min(p => p.Z);
            var maxX = pts.Max(p => p.X);
            var maxY = pts.Max(p => p.Y);
            var maxZ = pts.Max(p => p.Z);

            return new BoundingBoxXYZ
            {
                Min = new XYZ(minX, minY, minZ),
                Max = new XYZ(maxX, maxY, maxZ),
                Enabled = true
            };
        }

        /// <summary>
        /// Возвращает объединённый BoundingBox из двух.
        /// </summary>
        private static BoundingBoxXYZ UnionBoundingBox(BoundingBoxXYZ a, BoundingBoxXYZ b)
        {
            // Per-axis minima and maxima, so the result encloses both boxes even when they do not
            // overlap.
            var min = new XYZ(
                Math.Min(a.Min.X, b.Min.X),
                Math.Min(a.Min.Y, b.Min.Y),
                Math.Min(a.Min.Z, b.Min.Z)
            );
            var max = new XYZ(
                Math.Max(a.Max.X, b.Max.X),
                Math.Max(a.Max.Y, b.Max.Y),
                Math.Max(a.Max.Z, b.Max.Z)
            );
            return new BoundingBoxXYZ
            {
                Min = min,
                Max = max,
                Enabled = true
            };
        }

        /// <summary>
        /// The comparison ignores case and drops directory and extension. Then the Revit title
        /// containing the report name counts as a match, so the title "Tower_detached" matches
        /// "Tower"; a report name "Tower_KR" does not match the title "Tower". Anything after the
        /// last dot is treated as an extension.
        /// </summary>
        private static bool SameFile(string revitTitle, string reportName)
        {
            string BareName(string s) => Path.GetFileNameWithoutExtension(s).ToLower();
            // Lower-casing both sides makes the Contains check case-insensitive, as the summary
            // states.
            return BareName(revitTitle).Contains(BareName(reportName));
        }

        private static void Warn(string msg)
        {
            // The dialog is modal, so the log line is written only after the user closes it.
            TaskDialog.Show("Clashes Manager", msg);
            Logger.Write(LOG, "WARN: " + msg);
        }
        #endregion

        private static View3D GetOrCreateClashView(UIDocument uidoc)
        {
            Document doc = uidoc.Document;

            // 1. уже есть
            var view = new FilteredElementCollector(doc)
                       .OfClass(typeof(View3D))
                       .Cast<View3D>()
                       .FirstOrDefault(v => !v.IsTemplate &&
                                            !v.IsPerspective &&
                                            v.Name.Equals("ELVORIA_ClashView",
                                                          StringComparison.OrdinalIgnoreCase));
            // The lookup ignores case, so a view renamed only in letter case is reused instead of
            // duplicated.
            if (view != null)
            {
                uidoc.ActiveView = view;
                return view;
            }

            // 2. создаём
            var vft = new FilteredElementCollector(doc)
                        .OfClass(typeof(ViewFamilyType))
                        .Cast<ViewFamilyType>()
                        .First(t => t.ViewFamily == ViewFamily.ThreeDimensional);

            using (Transaction t = new Transaction(doc, "CM – Создать ELVORIA_ClashView"))
            {
                t.Start();
                view = View3D.CreateIsometric(doc, vft.Id);
                view.Name = "ELVORIA_ClashView";
                t.Commit();
            }

            uidoc.ActiveView = view;
            // Refreshes after switching to the new view so it is drawn before isolation changes
            // it.
            uidoc.RefreshActiveView();
            return view;
        }
    }
}
