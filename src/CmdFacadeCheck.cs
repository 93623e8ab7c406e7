/*
 * Checks a Revit model's facades by probing each curtain-facade wall, each plaster-facade wall and
 * each curtain-facade framing or generic-model element for nearby insulation walls, and reports
 * insulation of the other facade kind as an error. Execute collects the element sets by type name
 * and volume, then runs three phases: walls go to GetWallsClashLineBase, which works from their
 * straight location line, and the other elements go to GetWallsClasModel, which works from their
 * bounding box. Walls whose geometry could not be intersected go into one shared list, so later
 * probes skip them. Results go to Log, and outside SilenceMode the user may open a named 3D view
 * with the error elements isolated; the view is created on first use and reused after that.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Concept;
using Concept.Helpers;
using Concept.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;


namespace Concept
{
    /// <summary>
    /// Manual mode means the command opens its own transactions, and it does so only for the result
    /// view; the checking phases only read the model.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    class CmdFacadeCheck : CmdBaseClass, IExternalCommand
    {
        /// <summary>
        /// Returns Cancelled when there are no facade elements or the user declines the 3D view,
        /// Failed on any exception or on a progress bar failure, and Succeeded otherwise, including
        /// a SilenceMode run that found errors.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Label passed to every KLogger.SendLog call in this method.
            string command = @"Чек-лист BIM_Проверка фасадов";
            UIDocument UIDoc = commandData.Application.ActiveUIDocument;
            Document doc = UIDoc.Document;
            try
            {
                // Description and Correct are inherited members. Correct starts false and becomes
                // true only when the checks find no error.
                Description = "Под штукатурным фасадом находится утеплитель штукатурного фасада, а под навесным - навесной";
                Correct = false;

                // Exact type names, read from ALL_MODEL_TYPE_NAME of the element's type, that mark
                // an element as curtain facade. The same list feeds both the wall set and the
                // framing/generic-model set.
                List<string> facadeHi = new List<string> { "Навесной фасад", "Навесной фасад. Кладка", "Навесной фасад. Префаб" };
                // The two insulation type names. Walls of either type are the only candidates that
                // any phase tests against.
                List<string> facadeInsulation = new List<string> { "Утепление навесного фасада", "Утепление штукатурного фасада" };
                TaskDialog taskDialog = new TaskDialog("Проверка фасадов");
                // allErrors receives ids in pairs (facade element, offending wall) and may hold
                // repeats. allUnchecked collects walls whose intersection threw and is passed back
                // into every later probe.
                List<ElementId> allErrors = new List<ElementId>();
                List<ElementId> allUnchecked = new List<ElementId>();
                List<Element> listHi = new List<Element>();
                List<Element> listKR = new List<Element>();
                List<string> allWalls = new List<string>();
                Autodesk.Revit.DB.View viewErr = null;


                // Curtain-facade elements in these two categories go to listKR, not listHi,
                // because they are probed through their bounding box in the third phase.
                List<BuiltInCategory> builtInCategories = new List<BuiltInCategory> { BuiltInCategory.OST_StructuralFraming, BuiltInCategory.OST_GenericModel };
                foreach (BuiltInCategory category in builtInCategories)
                {
                    // Revit reports volume in cubic feet; dividing by 35.315 gives cubic metres.
                    // Only elements above 0.0019 m³ are kept, e.g. 0.07 ft³ / 35.315 ≈ 0.00198 m³
                    // passes. This also drops zero-volume and sliver elements, and elements with
                    // no type or no volume parameter.
                    List<Element> HiFinding = new FilteredElementCollector(doc)
                    .OfCategory(category)
                    .WhereElementIsNotElementType()
                    .Where(e => facadeHi.Contains(doc.GetElement(e.GetTypeId())?.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_NAME)?.AsString()))
                    .Where(
                        e => (e.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED)?.AsDouble() ?? 0) / 35.315 > 0.0019
                    )
                    .ToList();
                    // Results from both categories accumulate in one list, so listKR ends up
                    // holding framing first, then generic models.
                    listKR.AddRange(HiFinding);
                }

                // Curtain-facade walls, using the same type-name and volume filters as above; they
                // are checked in the first phase.
                List<Element> facadeHiWalls = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_Walls)
                .Where(e => facadeHi.Contains(doc.GetElement(e.GetTypeId())?.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_NAME)?.AsString()))
                .Where(
                       e => (e.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED)?.AsDouble() ?? 0) / 35.315 > 0.0019
                                            ).ToList();

                listHi.AddRange(facadeHiWalls);

                // Plaster-facade walls, matched on one exact type name. An element with no type,
                // no name parameter or no volume parameter is dropped.
                List<Element> decorWalls = new FilteredElementCollector(doc).
            OfClass(typeof(Wall))
            .WhereElementIsNotElementType().Where(
            w =>
            {
                Element ww = doc.GetElement(w.GetTypeId());
                Parameter p = ww?.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_NAME);
                return p != null && p.AsString() == "Штукатурка фасадная";
            })
            .Where(w =>
            {
                Parameter p = w.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED);
                return p != null && p.AsDouble() / 35.315 > 0.0019;
            })
            .ToList();

                // Insulation walls of both kinds. They are never checked themselves, only tested
                // as neighbours of the facade elements.
                List<Element> decorWallsInsulation = new FilteredElementCollector(doc).OfClass(typeof(Wall))
            .WhereElementIsNotElementType().Where(
            w =>
            {
                Element ww = doc.GetElement(w.GetTypeId());
                Parameter p = ww?.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_NAME);
                return p != null && facadeInsulation.Contains(p.AsString());
            }).Where(
                w =>
                {
                    Parameter p = w.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED);
                    return p != null && p.AsDouble() / 35.315 > 0.0019;
                }).ToList();

                // The command cancels only when all three facade sets are empty. An empty
                // insulation set does not cancel; the probes then return no walls and the run
                // reports no errors.
                if (listHi.Count == 0 & decorWalls.Count == 0 & listKR.Count == 0)
                {
                    if (SilenceMode)
                    {
                        Log.Add("В модели не найдены фасадные панели", LOG.LogStatus.Warning);
                        return Result.Cancelled;
                    }
                    else
                    {
                        TaskDialog WarningNonFacade = Features.CreateTaskDialog("Отсутствует фасад", "В модели не найдены фасадные панели", "", TaskDialogIcon.TaskDialogIconWarning);
                        WarningNonFacade.Show();
                        if (!SilenceMode) KLogger.SendLog(command, doc);
                        return Result.Cancelled;
                    }
                }
                // One progress bar is reused: CreateProcess resets it for each of the three
                // phases, with that phase's element count.
                ProgressBarHelper checkWallsBar = new ProgressBarHelper();
                checkWallsBar.CreateProcess("Проверка навесных фасадов", listHi.Count());
                // Each phase restarts StopWatch and clears TimeLogger, and TakeTime is called with
                // a heading when the phase ends.
                StopWatch.Restart();
                TimeLogger.Clear();
                TimeLogger.AppendLine("Старт");

                //listHi
                foreach (Element hi in listHi)
                {
                    (List<Autodesk.Revit.DB.Wall> walls, List<ElementId> listIdGrError) = GetWallsClashLineBase(doc, hi, decorWallsInsulation, allUnchecked);
                    // A null result means the element has no straight location line or no bounding
                    // box; such an element is skipped with no error and no unchecked entry.
                    if (walls != null)
                    {
                        if (walls.Count > 0)
                        {
                            foreach (Autodesk.Revit.DB.Wall wall in walls)
                            {
                                // The type lookup needs no null checks, because every candidate
                                // wall already passed the insulation type-name filter.
                                string s = doc.GetElement(wall.GetTypeId()).get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_NAME).AsString();
                                // For a curtain facade, any touching insulation that is not
                                // curtain insulation is an error. An element with no insulation
                                // nearby raises nothing, because only a wrong type is flagged.
                                if (s != "Утепление навесного фасада")
                                {
                                    allErrors.Add(hi.Id);
                                    allErrors.Add(wall.Id);
                                }
                            }
                        }
                    }
                    // The probe may list the same wall several times (once per failing ray), so
                    // ids are added to allUnchecked only if absent.
                    if (listIdGrError != null)
                    {
                        foreach (ElementId ele in listIdGrError)
                        {
                            if (!allUnchecked.Contains(ele))
                            {
                                allUnchecked.Add(ele);
                            }
                        }
                    }
                    // If advancing the progress bar throws, the run stops with Failed, and the
                    // later phases and the log step do not run.
                    try
                    {
                        checkWallsBar.Next();
                    }
                    catch (Exception)
                    {
                        if (!SilenceMode) KLogger.SendLog(command, doc);
                        return Result.Failed;
                    }
                }
                TakeTime("\n====Проверка навесного фасада====");
                StopWatch.Restart();
                TimeLogger.Clear();
                checkWallsBar.CreateProcess("Проверка штукатурных фасадов", decorWalls.Count());

                // Second phase: plaster walls, probed in the same way as the curtain walls.
                foreach (Element dw in decorWalls)
                {
                    (List<Autodesk.Revit.DB.Wall> walls, List<ElementId> listIdGrError) = GetWallsClashLineBase(doc, dw, decorWallsInsulation, allUnchecked);
                    if (walls != null)
                    {
                        if (walls.Count > 0)
                        {
                            foreach (Autodesk.Revit.DB.Wall wall in walls)
                            {
                                string s = doc.GetElement(wall.GetTypeId()).get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_NAME).AsString();
                                // For plaster facade, the rule is reversed: touching
                                // curtain-facade insulation is the error.
                                if (s != "Утепление штукатурного фасада")
                                {
                                    allErrors.Add(dw.Id);
                                    allErrors.Add(wall.Id);
                                }
                            }
                        }
                    }
                    if (listIdGrError != null)
                    {
                        foreach (ElementId ele in listIdGrError)
                        {
                            if (!allUnchecked.Contains(ele))
                            {
                                allUnchecked.Add(ele);
                            }
                        }
                    }
                    try
                    {
                        checkWallsBar.Next();
                    }
                    catch (Exception)
                    {
                        if (!SilenceMode) KLogger.SendLog(command, doc);
                        return Result.Failed;
                    }
                }
                TakeTime("\n====Проверка навесного фасада====");
                StopWatch.Restart();
                TimeLogger.Clear();
                // The bar is created even when listKR is empty; the guard below then skips the
                // loop.
                checkWallsBar.CreateProcess("Проверка навесных фасадов", listKR.Count());
                if (listKR.Count != 0)
                {
                    // Third phase: framing and generic models have no usable location line here,
                    // so GetWallsClasModel derives a probe line from each element's bounding box.
                    foreach (Element kr in listKR)
                    {
                        (List<Autodesk.Revit.DB.Wall> walls, List<ElementId> listIdGrError) = GetWallsClasModel(doc, kr, decorWallsInsulation, allUnchecked);
                        if (walls != null)
                        {
                            if (walls.Count > 0)
                            {
                                foreach (Autodesk.Revit.DB.Wall wall in walls)
                                {
                                    string s = doc.GetElement(wall.GetTypeId()).get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_NAME).AsString();
                                    // Framing and generic models are held to the curtain-facade
                                    // rule.
                                    if (s != "Утепление навесного фасада")
                                    {
                                        allErrors.Add(kr.Id);
                                        allErrors.Add(wall.Id);
                                    }
                                }
                            }
                        }
                        if (listIdGrError != null)
                        {
                            foreach (ElementId ele in listIdGrError)
                            {
                                if (!allUnchecked.Contains(ele))
                                {
                                    allUnchecked.Add(ele);
                                }
                            }
                        }
                        try
                        {
                            checkWallsBar.Next();
                        }
                        catch (Exception)
                        {
                            if (!SilenceMode) KLogger.SendLog(command, doc);
                            return Result.Failed;
                        }
                    }
                }
                checkWallsBar.Close();
                TakeTime("\n====Проверка навесного фасада====");


                string textListNeResErr = string.Join(",", allUnchecked);
                string textListMessage = string.Join(",", allErrors);
                // A wall hit by several rays or solids appears several times in allErrors. The
                // distinct list decides success and is what gets isolated in the view.
                List<ElementId> allErrorsDistinct = allErrors.Distinct().ToList();
                if (allErrorsDistinct.Count == 0)
                {
                    Log.Add("Ошибок нет");
                    Correct = true;

                }
                else
                {
                    Log.Add("Ошибки в фасадах", LOG.LogStatus.Error, allErrors);
                }

                // Unchecked walls are reported as a warning whether or not errors were found.
                if (allUnchecked.Count != 0)
                {
                    Log.Add("Невозможно проверить элементы:", LOG.LogStatus.Warning, allUnchecked);
                }

                OpenLog();

                if (allErrorsDistinct.Count != 0)
                {
                    // The result view is looked up by exact name among non-template 3D views, so a
                    // view from an earlier run is reused rather than duplicated.
                    Autodesk.Revit.DB.View view = new FilteredElementCollector(doc)
                .OfClass(typeof(View3D))
                .WhereElementIsNotElementType()
                .Cast<Autodesk.Revit.DB.View>()
                .Where(it => it.Name == "ELVORIA_Проверка фасадов")
                .FirstOrDefault();

                    taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, @"Показать на 3D-виде");
                    TaskDialogResult tResult = TaskDialogResult.Cancel;
                    // In SilenceMode the run ends here with Succeeded once errors are logged: no
                    // dialog is shown, no view is touched and no KLogger call is made.
                    if (SilenceMode)
                    {
                        return Result.Succeeded;
                    }
                    else
                        tResult = taskDialog.Show();
                    // Closing the dialog or choosing anything other than the command link ends the
                    // run with Cancelled, though the errors are already logged.
                    if (tResult != TaskDialogResult.CommandLink1)
                    {
                        if (!SilenceMode) KLogger.SendLog(command, doc);
                        return Result.Cancelled;
                    }

                    // No view with that name exists yet: create one inside a transaction, name it
                    // so later runs find it, and isolate the errors in it.
                    if (view == null)
                    {
                        using (Transaction tr = new Transaction(doc))
                        {
                            tr.Start("Создание 3д вида");
                            // Takes the first 3D view family type in the document.
                            ViewFamilyType viewFamilyType = new FilteredElementCollector(doc)
                            .OfClass(typeof(ViewFamilyType))
                            .Cast<ViewFamilyType>()
                            .Where(it => it.ViewFamily == ViewFamily.ThreeDimensional)
                            .FirstOrDefault();

                            viewErr = View3D.CreateIsometric(doc, viewFamilyType.Id);
                            viewErr.Name = "ELVORIA_Проверка фасадов";
                            // If isolation or setting the display style fails, the user is told,
                            // but the transaction still commits, so the named view is kept.
                            try
                            {
                                viewErr.IsolateElementsTemporary(allErrorsDistinct);
                                viewErr.DisplayStyle = DisplayStyle.Shading;
                            }
                            catch
                            {
                                TaskDialog.Show("Проверка фасадов", "Невозможно изолировать");
                            }

                            tr.Commit();

                        }
                        // The view is activated only after Commit, because Revit does not allow
                        // changing the active view while a transaction is open.
                        UIDoc.ActiveView = viewErr;
                    }
                    else
                    {
                        // Here the view is activated before the transaction opens, for the same
                        // reason.
                        UIDoc.ActiveView = view;
                        using (Transaction tr = new Transaction(doc))
                        {
                            tr.Start("Проверка фасадов");
                            // Clears any isolation left from an earlier run, so only this run's
                            // errors are shown.
                            view.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);

                            try
                            {
                                view.IsolateElementsTemporary(allErrorsDistinct);
                                view.DisplayStyle = DisplayStyle.Shading;
                            }
                            catch
                            {

                                TaskDialog.Show("Проверка фасадов", "Невозможно изолировать");
                            }
                            tr.Commit();
                        }
                    }
                }
                if (!SilenceMode) KLogger.SendLog(command, doc);
                return Result.Succeeded;
            }
            catch (Exception exception)
            {
                // In SilenceMode an exception yields Failed with no window and no KLogger call.
                if (!SilenceMode)
                {
                    LogWnd eWnd = new LogWnd(exception.Message);
                    KLogger.SendLog(command, doc, false);
                    eWnd.Show();
                }
                return Result.Failed;
            }
        }
        /// <summary>
        /// Находит стены из списка, которые пересекают короткие отрезки, проведённые перпендикулярно от середины исходного элемента. 
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <param name="baseWall">Исходная стена</param>
        /// <param name="wallsBB">Стены для сверки </param>
        /// <param name="listGroupErr">Элементы, которые уже не удалось проверить</param>
        /// <returns>Найденные стены и элементы, которые не удалось проверить</returns>
        private static (List<Autodesk.Revit.DB.Wall>, List<ElementId>) GetWallsClashLineBase(
            Document doc,
            Element baseWall,
            List<Element> wallsBB,
            List<ElementId> listGroupErr)
        {

            // ListWalls gains one entry for each ray and solid pair that intersects, so the same
            // wall can appear several times.
            List<Autodesk.Revit.DB.Wall> ListWalls = new List<Autodesk.Revit.DB.Wall>();
            List<ElementId> listIdGrError = new List<ElementId>();
            List<Autodesk.Revit.DB.Line> listLines = new List<Autodesk.Revit.DB.Line>();
            List<double> vs = new List<double>();
            List<ElementId> allId = new List<ElementId>(); ;

            // Only elements placed by a straight line can be probed here. Anything else returns
            // (null, null), which the caller treats as nothing to report.
            LocationCurve locCurve = baseWall.Location as LocationCurve;
            if (locCurve == null) { return (null, null); }
            Autodesk.Revit.DB.Line l = locCurve.Curve as Autodesk.Revit.DB.Line;
            if (l == null) { return (null, null); }
            // per is dir turned 90° in the XY plane, so the probes run horizontally across the
            // wall's thickness. For example, dir (1,0,0) gives per (0,1,0).
            Autodesk.Revit.DB.XYZ dir = l.Direction.Normalize();
            Autodesk.Revit.DB.XYZ per = new XYZ(-dir.Y, dir.X, 0);
            // Probe heights are the bounding box bottom, top and middle; for Z from 0 to 30 ft
            // they are 0, 30 and 15.
            vs.Add(baseWall.get_BoundingBox(null).Min.Z);
            vs.Add(baseWall.get_BoundingBox(null).Max.Z);
            double q = baseWall.get_BoundingBox(null).Min.Z + (baseWall.get_BoundingBox(null).Max.Z - baseWall.get_BoundingBox(null).Min.Z) / 2;
            vs.Add(q);
            foreach (double v in vs)
            {
                // At each height, the location line's midpoint is lifted to that height, and two
                // rays of 1640/5000 = 0.328 ft go out from it, one to each side. A line from (0,0)
                // to (10,0) at Z 15 gives rays from (5,0,15) to (5,±0.328,15). This makes six rays
                // in all.
                Autodesk.Revit.DB.Line l1 = Autodesk.Revit.DB.Line.CreateBound(new XYZ(l.GetEndPoint(0).X, l.GetEndPoint(0).Y, v), new XYZ(l.GetEndPoint(1).X, l.GetEndPoint(1).Y, v));
                XYZ cpLocation = (l1.GetEndPoint(0) + l1.GetEndPoint(1)) / 2;
                listLines.Add(Autodesk.Revit.DB.Line.CreateBound(cpLocation, cpLocation + per * (1640 / 5000d)));
                listLines.Add(Autodesk.Revit.DB.Line.CreateBound(cpLocation, cpLocation - per * (1640 / 5000d)));
            }

            BoundingBoxXYZ bb = baseWall.get_BoundingBox(null);
            if (bb == null) return (null, null);
            // The search box is the element's bounding box grown by 0.656 ft in X and Y but not in
            // Z, so a candidate must overlap the element's height range.
            double margin = 0.656;
            XYZ min = bb.Min.Subtract(new XYZ(margin, margin, 0));
            XYZ max = bb.Max.Add(new XYZ(margin, margin, 0));
            BoundingBoxIntersectsFilter filter = new BoundingBoxIntersectsFilter(new Outline(min, max));
            foreach (Element e in wallsBB) { allId.Add(e.Id); }
            // Revit's collector throws on an empty id list; with no candidates nothing can touch.
            if (allId.Count == 0) return (ListWalls, listIdGrError);
            // The collector is limited to the insulation ids, so every hit is a Wall and the cast
            // in the loop below holds.
            var byBoxWall = new FilteredElementCollector(doc, allId).WherePasses(filter).ToList();
            Autodesk.Revit.DB.Options opt = new Autodesk.Revit.DB.Options();
            opt.ComputeReferences = true;
            foreach (Autodesk.Revit.DB.Wall w in byBoxWall)
            {
                // Skips the element itself, in case it is also in the candidate list.
                if (w.Id == baseWall.Id) { continue; }
                // Walls that already failed, in an earlier probe or earlier in this one, are not
                // intersected again.
                if (listGroupErr.Contains(w.Id) | listIdGrError.Contains(w.Id)) { continue; }
                GeometryElement gEle = w.get_Geometry(opt);

                // Only solids directly in the wall's geometry are tested; other geometry objects
                // are passed over.
                foreach (GeometryObject gObj in gEle)
                {
                    Solid solid = gObj as Solid;
                    if (null != solid)
                    {
                        foreach (Autodesk.Revit.DB.Line variable in listLines)
                        {
                            try
                            {
                                SolidCurveIntersection curveInter = solid.IntersectWithCurve(
                            variable,
                            new SolidCurveIntersectionOptions());
                                // Any intersection segment counts as contact, however short, so a
                                // wall reached by k rays is added k times.
                                if (curveInter.SegmentCount != 0) { ListWalls.Add(w); }
                            }
                            catch
                            {
                                // An intersection failure marks the wall as unchecked instead of
                                // aborting. The remaining rays are still tried, so the id may be
                                // added more than once; the caller removes the repeats.
                                listIdGrError.Add(w.Id);
                            }
                        }
                    }
                }
            }
            return (ListWalls, listIdGrError);
        }
        /// <summary>
        /// Находит стены из списка, которые пересекают короткие отрезки, проведённые перпендикулярно от середины габарита исходного элемента. 
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <param name="baseWall">Исходный элемент</param>
        /// <param name="wallsBB">Стены для сверки </param>
        /// <param name="listGroupErr">Элементы, которые уже не удалось проверить</param>
        /// <returns>Найденные стены и элементы, которые не удалось проверить</returns>

        private static (List<Autodesk.Revit.DB.Wall>, List<ElementId>) GetWallsClasModel(
            Document doc,
            Element baseWall,
            List<Element> wallsBB,
            List<ElementId> listGroupErr)
        {
            List<Autodesk.Revit.DB.Wall> ListWalls = new List<Autodesk.Revit.DB.Wall>();
            List<ElementId> listIdGrError = new List<ElementId>();
            List<Autodesk.Revit.DB.Line> listLines = new List<Autodesk.Revit.DB.Line>();
            List<double> vs = new List<double>();
            List<ElementId> allId = new List<ElementId>();

            // Works like GetWallsClashLineBase, but the probe line comes from the bounding box
            // because the element may have no location line.
            BoundingBoxXYZ bbox = baseWall.get_BoundingBox(null);
            if (bbox == null) return (null, null);
            // left, left3 and left1 are bounding box corners on the bottom plane: dim1 is the X
            // extent and dim2 is the Y extent. left2 is not used afterwards.
            XYZ min = bbox.Min;
            XYZ right = bbox.Max;
            XYZ left = new XYZ(min.X, min.Y, min.Z);
            XYZ left3 = new XYZ(right.X, min.Y, min.Z);
            XYZ left1 = new XYZ(right.X, right.Y, min.Z);
            XYZ left2 = new XYZ(min.X, right.Y, min.Z);
            double dim1 = left.DistanceTo(left3);
            double dim2 = left3.DistanceTo(left1);
            // The probe line runs along the longer plan side, through the middle of the shorter
            // one. A box 10 ft in X by 1 ft in Y gives dim1 = 10 ≥ dim2 = 1, so the line runs
            // along X at the mid Y, and the rays then point in ±Y.
            bool vertical = dim1 >= dim2;
            Autodesk.Revit.DB.Line line;
            if (vertical)
            {
                double middlePoint = (min.Y + right.Y) / 2;
                line = Autodesk.Revit.DB.Line.CreateBound(new XYZ(min.X, middlePoint, min.Z), new XYZ(right.X, middlePoint, min.Z));
            }
            else
            {
                double middlePoint = (min.X + right.X) / 2;
                line = Autodesk.Revit.DB.Line.CreateBound(new XYZ(middlePoint, min.Y, min.Z), new XYZ(middlePoint, right.Y, min.Z));
            }
            if (line == null) { return (null, null); }
            Autodesk.Revit.DB.XYZ dir = line.Direction.Normalize();
            Autodesk.Revit.DB.XYZ per = new XYZ(-dir.Y, dir.X, 0);
            // Same three probe heights as in GetWallsClashLineBase: bounding box bottom, top and
            // middle.
            vs.Add(baseWall.get_BoundingBox(null).Min.Z);
            vs.Add(baseWall.get_BoundingBox(null).Max.Z);
            double q = baseWall.get_BoundingBox(null).Min.Z + (baseWall.get_BoundingBox(null).Max.Z - baseWall.get_BoundingBox(null).Min.Z) / 2;
            vs.Add(q);
            foreach (double v in vs)
            {
                Autodesk.Revit.DB.Line l1 = Autodesk.Revit.DB.Line.CreateBound(new XYZ(line.GetEndPoint(0).X, line.GetEndPoint(0).Y, v), new XYZ(line.GetEndPoint(1).X, line.GetEndPoint(1).Y, v));
                XYZ cpLocation = (l1.GetEndPoint(0) + l1.GetEndPoint(1)) / 2;
                // Rays here reach 0.984 ft to each side of the centre, three times the 0.328 ft
                // used for walls, because they start at the middle of the bounding box rather than
                // on a location line.
                listLines.Add(Autodesk.Revit.DB.Line.CreateBound(cpLocation, cpLocation + per * 0.984));
                listLines.Add(Autodesk.Revit.DB.Line.CreateBound(cpLocation, cpLocation - per * 0.984));
            }

            BoundingBoxXYZ bb = baseWall.get_BoundingBox(null);
            if (bb == null) return (null, null);
            // Same 0.656 ft plan-only margin and candidate search as in GetWallsClashLineBase.
            double margin = 0.656;
            XYZ min1 = bb.Min.Subtract(new XYZ(margin, margin, 0));
            XYZ max = bb.Max.Add(new XYZ(margin, margin, 0));
            BoundingBoxIntersectsFilter filter = new BoundingBoxIntersectsFilter(new Outline(min1, max));
            foreach (Element e in wallsBB) { allId.Add(e.Id); }
            if (allId.Count == 0) return (ListWalls, listIdGrError);
            var byBoxWall = new FilteredElementCollector(doc, allId).WherePasses(filter).ToList();
            Autodesk.Revit.DB.Options opt = new Autodesk.Revit.DB.Options();
            opt.ComputeReferences = true;
            // Same contact and failure handling as in GetWallsClashLineBase: a repeated entry for
            // each ray that hits, and an unchecked mark when intersection throws.
            foreach (Autodesk.Revit.DB.Wall w in byBoxWall)
            {
                if (w.Id == baseWall.Id) { continue; }
                if (listGroupErr.Contains(w.Id) | listIdGrError.Contains(w.Id)) { continue; }
                GeometryElement gEle = w.get_Geometry(opt);

                foreach (GeometryObject gObj in gEle)
                {
                    Solid solid = gObj as Solid;
                    if (null != solid)
                    {
                        foreach (Autodesk.Revit.DB.Line variable in listLines)
                        {
                            try
                            {
                                SolidCurveIntersection curveInter = solid.IntersectWithCurve(
                            variable,
                            new SolidCurveIntersectionOptions());
                                if (curveInter.SegmentCount != 0) { ListWalls.Add(w); }
                            }
                            catch
                            {
                                listIdGrError.Add(w.Id);
                            }
                        }
                    }
                }
            }
            return (ListWalls, listIdGrError);
        }
        public static void Run(UIApplication uiapp)
        {
            Document doc = uiapp.ActiveUIDocument.Document;
        }
    }

}
