/*
 * Checks that walls, selected casework and structural columns reach up to the monolithic slab
 * above them, and reports the ones that stop short. Execute gathers slabs from the host model or,
 * if the host has none, from linked models, and turns them into solids in host coordinates. It
 * hands these solids and the vertical elements to CheckHeight. CheckHeight probes upward from the
 * centre of each element's top face and splits the elements into short ones and unmeasured ones.
 * ShowLogAndElements then logs the outcome in silent mode, or shows a dialog that can colour and
 * isolate the findings on a named 3D view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.DB;
using Concept.Extensions;
using static Concept.Features;


namespace Concept
{
    /// <summary>
    /// Manual mode means Revit opens no transaction for the command, so the view changes in
    /// ShowLogAndElements open their own.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    class HeigthOfVertElements : CmdBaseClass, IExternalCommand
    {
        /// <summary>
        /// Returns Succeeded whenever the run reaches the end, even when short elements are found;
        /// the verdict goes into Correct instead. Any exception from collection, geometry or
        /// display ends in Failed.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDoc = commandData.Application.ActiveUIDocument;
            Document doc = uiDoc.Document;
            View view = doc.ActiveView;

            // Compared in GetPlates with HOST_AREA_COMPUTED, which Revit gives in square feet, so
            // smaller slabs are dropped.
            double areaLimit = 10.764; // min 1 sq metre
            Description = "Cтены, инженерные ниши, пилоны, колонны, вентканалы от перекрытия до перекрытия";
            string commandName = "Чек-лист BIM_Примыкание к перекрытию вертикальных элементов";
            // CheckHeight fills this with elements it could not measure, such as those with no
            // upward planar face.
            List<Element> wrongVerticalElements = new List<Element>();
            List<Element> verticalElements = new List<Element>();
            try
            {
                #region Links logic
                List<Document> links = GetLinkedDocuments(doc);
                // The same options serve both slab and element geometry, so both are read at fine
                // detail.
                Options viewSpecificOptions = new Options
                {
                    DetailLevel = ViewDetailLevel.Fine,
                    ComputeReferences = true
                };
                #endregion
                #region Vertical elements
                List<Element> plates = this.GetPlates(links, doc, areaLimit);
                // Vertical elements come from the host only, never from links.
                verticalElements = GetVertical(doc);
                // A slab from a link lies in the link's coordinates, so it is moved by the
                // placement of each instance of that link; a host slab is taken as it is.
                List<RevitLinkInstance> linkInstances = new FilteredElementCollector(doc)
                    .OfClass(typeof(RevitLinkInstance)).Cast<RevitLinkInstance>().ToList();
                // If a host slab's geometry holds no solid, First throws and the command ends in
                // the catch below. A link placed twice yields two solids for each of its slabs.
                List<Solid> plateSolids = plates
                    .SelectMany(p => p.Document.Equals(doc)
                        ? new List<Solid> { p.get_Geometry(viewSpecificOptions).First(it => it is Solid) as Solid }
                        : linkInstances.Where(l => p.Document.Equals(l.GetLinkDocument()))
                            .Select(l => SolidUtils.CreateTransformed(p.get_Geometry(viewSpecificOptions).First(it => it is Solid) as Solid, l.GetTotalTransform())))
                    .ToList();
                // wrongVerticalElements is filled as a side effect, so after this call it holds
                // the unmeasured elements.
                List<ElementId> wrongElementsId = CheckHeight(verticalElements, viewSpecificOptions, wrongVerticalElements, plateSolids);

                // Correct becomes true only for a silent run that found nothing; every interactive
                // path gives false.
                Correct = ShowLogAndElements(doc, uiDoc, wrongElementsId, wrongVerticalElements,
                    verticalElements, plates);
                #endregion
                if (!SilenceMode) Helpers.KLogger.SendLog(commandName, doc, true);
                
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // In silent mode a failure is reported only through the Failed result.
                if (!SilenceMode)
                {
                    Views.LogWnd log = new Views.LogWnd(ex.Message);
                    Helpers.KLogger.SendLog(commandName, doc, false);
                    log.Show();
                }

                return Result.Failed;
            }
        }
        /// <summary>
        /// Reports the outcome and returns whether the check passed. It returns true only in silent
        /// mode with both lists empty.
        /// </summary>
        bool ShowLogAndElements(Document doc, UIDocument uidoc, List<ElementId> wrongElementsId, List<Element> errors, 
                                   List<Element> verticalElements, List<Element> plates)
        {
            View view = doc.ActiveView;
            bool complete = false;
            View view_3d = null;
            TaskDialog dialog = new TaskDialog("Высота вертикальных конструкций");
            // An existing view with this name is reused, so repeated runs recolour the same view
            // instead of adding a new one.
            View view3d = new FilteredElementCollector(doc)
                .OfClass(typeof(View3D))
                .WhereElementIsNotElementType()
                .Cast<View>()
                .Where(it => it.Name == "ELVORIA_Проверка_Дотянутость")
                .FirstOrDefault();
            string errorLog = string.Join(Environment.NewLine, errors.Select(it => it.Id));

            // The all-clear branch needs both lists empty. A single unmeasured element sends the
            // run to the else branch even when nothing is short.
            if (wrongElementsId.Count == 0 & errors.Count == 0)
            {
                if (SilenceMode)
                {
                    Log.Add("Всё ок");
                    complete = true;
                }
                else
                {
                    dialog = CreateTaskDialog("Высота вертикальных конструкций", "Выполнено успешно",
                    $"Количество обработанных элементов: {verticalElements.Count()}" + '\t'
                    + $"Количество необработанных элементов: {errors.Count()}" + '\t'
                    + $"Количество недотянутых элементов: {wrongElementsId.Count()}", TaskDialogIcon.TaskDialogIconNone);

                    dialog.Show();

                    complete = false;
                }

            }
            else
            {
                if (SilenceMode)
                {
                    // Only short elements' ids are logged. If only unmeasured elements exist, this
                    // logs a count of zero and still fails the check.
                    Log.Add($"Количество недотянутых элементов: {wrongElementsId.Count()}", wrongElementsId);
                    complete = false;
                }
                else
                {
                    // Shows the same counts as the all-clear dialog, separated by newlines, and
                    // adds a link to show them on a 3D view.
                    dialog = CreateTaskDialog("Высота вертикальных конструкций", "Выполнено успешно",
                    $"Количество обработанных элементов: {verticalElements.Count()}" + '\n'
                    + $"Количество необработанных элементов: {errors.Count()}" + '\n'
                    + $"Количество недотянутых элементов: {wrongElementsId.Count()}", TaskDialogIcon.TaskDialogIconNone);
                    dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Показать на 3д-виде");

                    complete = false;
                    // The & does not short-circuit, so the dialog always appears. The view is
                    // touched only if the link was chosen and at least one element is short, so
                    // unmeasured elements alone never open it.
                    if ((int)dialog.Show() == (int)TaskDialogCommandLinkId.CommandLink1 & wrongElementsId.Count != 0)
                    {
                        if (view3d is null)
                        {
                            // The view is created, named and committed before it is made active.
                            // Colouring and isolation then run in a second transaction started on
                            // the same object.
                            Transaction viewTrans = new Transaction(doc);
                            viewTrans.Start("Создание 3д");
                            // Takes the first 3D view family type in the document.
                            ViewFamilyType viewFamilyType = new FilteredElementCollector(doc)
                                            .OfClass(typeof(ViewFamilyType))
                                            .Cast<ViewFamilyType>()
                                            .FirstOrDefault(it => it.ViewFamily == ViewFamily.ThreeDimensional);
                            view_3d = View3D.CreateIsometric(doc, viewFamilyType.Id);
                            view_3d.Name = "ELVORIA_Проверка_Дотянутость";
                            viewTrans.Commit();
                            uidoc.ActiveView = view_3d;
                            viewTrans.Start("Проверка дотянутость");
                            // Short elements are drawn red, and unmeasured ones orange.
                            ChangeElementsColorOnView(doc, wrongElementsId, new Autodesk.Revit.DB.Color(255, 0, 0));
                            List<ElementId> errorIds = errors.Select(it => it.Id).ToList();
                            ChangeElementsColorOnView(doc, errorIds, new Autodesk.Revit.DB.Color(255, 102, 0));
                            // Only host slabs are added to the isolated set, because only their
                            // ids belong to this document.
                            foreach (Element pl in plates.Where(it => it.Document.Equals(doc)))
                            {
                                wrongElementsId.Add(pl.Id);
                            }
                            foreach (ElementId elemId in errorIds)
                            {
                                wrongElementsId.Add(elemId);
                            }
                            wrongElementsId.AddRange(errorIds);
                            // If isolation throws, the colours are still committed and only a
                            // message is shown.
                            try
                            {
                                view_3d.IsolateElementsTemporary(wrongElementsId);
                            }
                            catch
                            {
                                TaskDialog.Show("Проверка дотянутости", "Невозможно изолировать");
                            }
                            viewTrans.Commit();
                        }
                        else
                        {
                            // The view already exists here, so it is activated before the
                            // transaction starts.
                            uidoc.ActiveView = view3d;
                            Transaction viewTrans = new Transaction(doc);
                            viewTrans.Start("Проверка дотянутость");
                            // Clears the overrides of every element in the view from earlier runs,
                            // so elements corrected since then lose their old colour.
                            FilteredElementCollector col = new FilteredElementCollector(doc, view3d.Id);
                                col.WhereElementIsNotElementType();
                            foreach (Element el in col)
                            {
                                var overrides = view3d.GetElementOverrides(el.Id);
                                if (!(overrides is null))
                                {
                                    view3d.SetElementOverrides(el.Id, new OverrideGraphicSettings());
                                }
                            }
                            // Any earlier temporary isolation is lifted before the new set is
                            // isolated.
                            view3d.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
                            ChangeElementsColorOnView(doc, wrongElementsId, new Autodesk.Revit.DB.Color(255, 0, 0));
                            List<ElementId> errorIds = errors.Select(it => it.Id).ToList();
                            ChangeElementsColorOnView(doc, errorIds, new Autodesk.Revit.DB.Color(255, 102, 0));
                            foreach (Element pl in plates.Where(it => it.Document.Equals(doc)))
                            {
                                wrongElementsId.Add(pl.Id);
                            }
                            foreach (ElementId elemId in errorIds)
                            {
                                wrongElementsId.Add(elemId);
                            }
                            wrongElementsId.AddRange(errorIds);
                            try
                            {
                                view3d.IsolateElementsTemporary(wrongElementsId);
                            }
                            catch
                            {
                                TaskDialog.Show("Проверка дотянутости", "Невозможно изолировать");
                            }
                            viewTrans.Commit();
                        }
                    }
                }
            }
            return complete;
        }
        #region Main methods
        /// <summary>
        /// Returns ids of elements whose top lies below a slab underside by up to one metre but not
        /// level with it, and appends unmeasurable elements to errors. For each element it draws a
        /// 1000 mm line straight up from its top. Slabs are tried in order until one crosses the
        /// line with its underside 0 to 1000 mm above the top, and that slab alone decides the
        /// element.
        /// </summary>
        List<ElementId> CheckHeight(List<Element> verticalElements, Options viewSpecificOptions, List<Element> errors, List<Solid> plateSolids)
        {
            ProgressBarHelper pb = new ProgressBarHelper();
            pb.CreateProcess("Проверка дотянутости", verticalElements.Count());
            List<ElementId> wrongElementsIds = new List<ElementId>();
            foreach (Element elem in verticalElements)
            {
                // GetFaces puts null in place of non-planar faces, and these are dropped here.
                List<PlanarFace> faces = GetFaces(elem, viewSpecificOptions).Where(f => f != null).ToList();
                // A face counts as the top if its normal points up to three decimals, so a normal
                // Z of 0.9999 still matches. If no face matches, planar is null.
                PlanarFace planar = faces.Where(it => Math.Round(it.FaceNormal.Z, 3) == 1).FirstOrDefault();
                XYZ point;
                XYZ direction;
                XYZ end;
                try
                {
                    // With no top face this throws NullReferenceException, which files the element
                    // as unmeasured and moves on.
                    BoundingBoxUV bUV = planar.GetBoundingBox();
                    // This is the centre of the face's parameter box, which Evaluate maps to a
                    // model point on the face.
                    UV uVPoint = new UV((bUV.Min.U + bUV.Max.U) / 2, (bUV.Min.V + bUV.Max.V) / 2);
                    point = planar.Evaluate(uVPoint);
                }
                catch (NullReferenceException ex)
                {
                    errors.Add(elem);
                    continue;
                }
                // This is one metre in Revit's internal feet, about 3.28 ft. A slab whose body
                // starts above the line's end is never found.
                direction = XYZ.BasisZ * UnitUtils.ConvertToInternalUnits(1000, UnitTypeId.Millimeters);
                end = point.Add(direction);
                Line line = Line.CreateBound(point, end);
                foreach (Solid plateSolid in plateSolids)
                {
                    bool isIntersect = false;
                    XYZ origin = null;
                    try
                    {
                        FaceArray faceArray = plateSolid.Faces;

                        List<PlanarFace> fa = new List<PlanarFace>();
                        foreach (PlanarFace pf in faceArray.OfType<PlanarFace>())
                        {
                            fa.Add(pf);
                        }

                        // The underside is the face whose normal points straight down to eight
                        // decimals, a stricter test than the one for tops. Its Origin gives the
                        // underside's height.
                        PlanarFace pl =
                            fa.Where(it => Math.Round(it.FaceNormal.Z, 8) == -1).FirstOrDefault();
                        origin = pl.Origin;
                        SolidCurveIntersection intersection =
                            plateSolid.IntersectWithCurve(line, new SolidCurveIntersectionOptions());
                        // Any crossing counts, even one where the element's top is already inside
                        // the slab.
                        if (intersection.SegmentCount != 0) isIntersect = true;
                    }
                    catch (Exception ex)
                    {
                        // A slab without a planar underside is skipped here; non-planar faces,
                        // such as a curved edge, are passed over above.
                        continue;
                    }

                    if (isIntersect)
                    {
                        double pointZ = ConvertFeetToMillimetres(point.Z);
                        double originZ = ConvertFeetToMillimetres(origin.Z);
                        double height = originZ - pointZ;
                        // Example: a top at 2980 mm and an underside at 3000 mm give 20, which is
                        // in range but not zero, so the element is recorded as short. An underside
                        // below the top gives a negative height, and the next slab is tried.
                        bool heightResult = height < 1000 && height >= 0;
                        // The gap itself is rounded to whole millimetres, so a top and an underside
                        // that differ by less than half a millimetre match.
                        bool originResult = ConvertFeetToMillimetres(origin.Z - point.Z) == 0;
                        if (heightResult && originResult)
                        {
                            // A level slab ends the search and leaves the element out of both
                            // lists.
                            break;
                        }
                        else if (heightResult && !originResult)
                        {
                            wrongElementsIds.Add(elem.Id);
                            break;
                        }
                    }
                }
                try
                {
                    // If advancing the progress bar throws, the whole check stops and returns null
                    // instead of a list.
                    pb.Next();
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            pb.Close();
            return wrongElementsIds;
        }
        #endregion
        #region Helper methods
        /// <summary>
        /// Returns every face of one main solid, with null for each face that is not planar. Walls
        /// give their first solid directly. Other elements use the largest-volume solid inside
        /// their first GeometryInstance, taken in model position.
        /// </summary>
        List<PlanarFace> GetFaces(Element elem, Options viewSpecificOptions)
        {
            List<PlanarFace> faces = new List<PlanarFace>();
            Solid solid;
            string elemCategoryName = ((BuiltInCategory)elem.Category.Id.GetElementIdValue()).ToString();
            if (elem is Wall)
            {
                solid = elem.get_Geometry(viewSpecificOptions).
                    FirstOrDefault(it => it is Solid) as Solid;
            }
            else
            {
                var geometry = elem.get_Geometry(viewSpecificOptions).ToList();
                GeometryInstance gi = geometry.
                    Where(it => it is GeometryInstance).
                    FirstOrDefault() as GeometryInstance;
                try
                {
                    solid = gi.GetInstanceGeometry().Where(it => it is Solid).OrderByDescending(it => (it as Solid).Volume).First() as Solid;
                }
                catch (Exception ex) when (ex is InvalidOperationException || ex is NullReferenceException)
                {
                    // Used when there is no GeometryInstance or no solid inside it. It takes the
                    // largest solid lying directly in the geometry, which may still be null.
                    solid = geometry.Where(it => it is Solid).OrderByDescending(it => (it as Solid).Volume).FirstOrDefault() as Solid;
                }
            }
            try
            {
                FaceArray fa = solid.Faces;

                foreach (object face in fa)
                {
                    faces.Add(face as PlanarFace);
                }
                return faces;

            }
            catch(NullReferenceException ex)
            {
                // No solid gives no faces, so CheckHeight files the element as unprocessed.
                return faces;
            }
        }
        /// <summary>
        /// Collects walls whose name lacks the given word, casework whose family name contains
        /// either of two given words, and all structural columns. Every element comes from the
        /// host.
        /// </summary>
        List<Element> GetVertical(Document doc)
        {
            List<Element> verticalElements = new List<Element>();

            List<Element> walls = new FilteredElementCollector(doc).
                                            OfCategory(BuiltInCategory.OST_Walls).
                                            WhereElementIsNotElementType().Where(it => !it.Name.Contains("Витраж")).ToList();
            walls.ForEach(it => verticalElements.Add(it));

            List<Element> nichesAndShaftPacks = new FilteredElementCollector(doc).
                                            OfCategory(BuiltInCategory.OST_Casework).
                                            WhereElementIsNotElementType().
                                            Where(it => (it as FamilyInstance).Symbol.FamilyName.Contains("Ниша") | (it as FamilyInstance).Symbol.FamilyName.Contains("Шахтпакет")).ToList();
            nichesAndShaftPacks.ForEach(it => verticalElements.Add(it));

            List<Element> columns = new FilteredElementCollector(doc).
                                            OfCategory(BuiltInCategory.OST_StructuralColumns).
                                            WhereElementIsNotElementType().ToList();
            columns.ForEach(it => verticalElements.Add(it));

            return verticalElements;
        }
        /// <summary>
        /// Returns floors and structural foundations whose lower-cased name contains the given word
        /// and whose computed area reaches areaLimit. An element without the area parameter gives
        /// null, and the comparison is then false, so it is dropped.
        /// </summary>
        List<Element> GetPlates(List<Document> links, Document doc, double areaLimit)
        {
            ElementCategoryFilter floorFilter = new ElementCategoryFilter(BuiltInCategory.OST_Floors);
            ElementCategoryFilter foundationFilter = new ElementCategoryFilter(BuiltInCategory.OST_StructuralFoundation);
            List<ElementFilter> filterList = new List<ElementFilter>();
            filterList.Add(foundationFilter);
            filterList.Add(floorFilter);
            LogicalOrFilter orFilter = new LogicalOrFilter(filterList);
            List<Element> plates = new FilteredElementCollector(doc)
                .WherePasses(orFilter)
                .WhereElementIsNotElementType()
                .Where(it => it.Name.ToLower().Contains("монолит"))
                .Where(it => it.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED)?.AsDouble() >= areaLimit)
                .ToList();

            // Links are searched only when the host has no matching slab, so the result holds all
            // host slabs or all linked ones, never a mix.
            if (plates.Count() == 0)
            {
                foreach (Document link in links)
                {
                    List<Element> floors = new FilteredElementCollector(link)
                   .WherePasses(orFilter)
                   .WhereElementIsNotElementType()
                   .Where(it => it.Name.ToLower().Contains("монолит"))
                   .Where(it => it.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED)?.AsDouble() >= areaLimit)
                   .ToList();
                    floors.ForEach(it => plates.Add(it));
                }
            }

            return plates;
        }
        #endregion
    }
}
