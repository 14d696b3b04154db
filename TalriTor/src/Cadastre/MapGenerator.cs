using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TalriTor.Cadastre.Objects;
using TalriTor.Common;
using TalriTor.Catalogues.Commands.Cadastre;
using TalriTor.Catalogues.Commands.Cadastre.Objects;
using Path = System.IO.Path;

namespace TalriTor.Cadastre
{
    //class for create map
    public class MapGenerator : IDisposable
    {
        private const double minLineLength = 0.000000001;
        private Document doc;
        private ProgressForm progressForm;

        public MapGenerator(Document doc)
        {
            this.doc = doc;
        }


        public void DestroyProgressForm()
        {
            if (progressForm != null)
                progressForm.Close();

            if (progressForm != null && !progressForm.IsDisposed)
                progressForm.Dispose();
        }


        //load map file
        public bool CreateMap(string downloadedFile, Autodesk.Revit.UI.UIApplication app)
        {
            //get svg object
            Objects.Svg svgMap = XmlParser.DeserializeElement<Objects.Svg>(downloadedFile);
            if (svgMap == null) return false;

            //getting amount of paths and labels
            int itemsCount = 0;
            ProjectPosition projectPosition = doc.ActiveProjectLocation.GetProjectPosition(XYZ.Zero);
            double angle = projectPosition.Angle;

            // Rotating by the negated project angle turns survey-north map coordinates into
            // project coordinates; the same rotation is built again per image in PlaceOrthoImage.
            Transform transform = Transform.CreateRotation(
                Autodesk.Revit.DB.XYZ.BasisZ,
                -angle);


            // Keyed by style name; groups sharing a style share its entry, as both Create methods
            // return the existing style. Text and line styles are kept apart, so a text style and a
            // line style of the same name do not replace each other.
            var styles = new Dictionary<string, ElementId>();
            var lineStyles = new Dictionary<string, ElementId>();
            foreach (var group in svgMap.Groups)
            {
                if (!String.IsNullOrEmpty(group.TextStyle))
                {
                    //creating text styles
                    ElementId textStyleId = CreateTextStyle(doc, group.TextStyle, group.FontSize, group.FontName, group.Color, group.IsBold, group.IsItalic);
                    // CreateTextStyle opens and commits its own transaction, so styles must be
                    // made here, before geometryTransaction starts; a nested Start would fail.
                    styles[group.TextStyle] = textStyleId;
                }

                if (!String.IsNullOrEmpty(group.LineStyle))
                {
                    ElementId lineStyleId = CreateLineStyle(doc, group.LineStyle, group.Color, group.Pen);
                    lineStyles[group.LineStyle] = lineStyleId;
                }

                // The progress maximum counts paths and labels only; images and sub-paths do not
                // advance the bar.
                itemsCount += group.Paths.Count + group.Labels.Count;
            }

            Objects.Point svgOrigin = svgMap.GetOrigin();

            progressForm = App.mainApp.GetProgress(LocalizedStrings.MsgMapZoneCreating + "...", itemsCount);

            // The view and level are created in their own committed transaction before the
            // geometry transaction, so they remain if geometry creation later throws.
            View labelV = CreateViewLevel(
                "BT_" + LocalizedStrings.Layout, 0, ViewFamily.FloorPlan);

            // Lines and labels are placed at the level's elevation so they lie in the view's
            // plane.
            double elevation = labelV.GenLevel.ProjectElevation;
            //creating map elements
            ICollection<ElementId> createdElements = new List<ElementId>();
            Transaction geometryTransaction = new Transaction(doc);
            try
            {
                geometryTransaction.Start("SolveRia - cadastre generator");
                FailureHandlingOptions fail = geometryTransaction.GetFailureHandlingOptions();
                // The preprocessor is attached before any line is created so warnings raised while
                // placing lines go through it.
                fail.SetFailuresPreprocessor(new InaccurateLine());
                geometryTransaction.SetFailureHandlingOptions(fail);

                foreach (Objects.Group group in svgMap.Groups)
                {
                    //Add Images
                    if (group.Images != null && group.Images.Count > 0)
                    {
                        foreach (var image in group.Images)
                        {
                            if (image.ImageFilePathExists)
                            {
                                // Images are placed without the project rotation here;
                                // PlaceOrthoImage applies it itself.
                                PlaceOrthoImage(image, group, svgOrigin, doc, labelV);
                            }
                        }
                    }

                    Element textNoteType = null;
                    //if text style was created
                    if (group.TextStyle != null && styles.ContainsKey(group.TextStyle))
                        textNoteType = doc.GetElement(styles[group.TextStyle]);

                    //get Id of line style if it was created
                    ElementId lineStyleId = null;
                    if (group.LineStyle != null && lineStyles.ContainsKey(group.LineStyle))
                        lineStyleId = lineStyles[group.LineStyle];

                    //creating lines
                    foreach (Objects.Path p in group.Paths)
                    {
                        // Each sub-path is drawn separately, so a path with sub-paths gives several
                        // disjoint polylines.
                        List<Objects.Path> subPaths = p.GetSubPaths().ToList();
                        if (subPaths.Count > 0)
                        {
                            foreach (Objects.Path sp in subPaths)
                            {
                                CreatePolyline(sp, svgOrigin, transform, lineStyleId, labelV, createdElements, elevation);
                            }
                        }

                        progressForm.Increment(1);
                    }


                    //creating labels
                    foreach (Objects.Label labelNote in group.Labels)
                    {
                        // Labels are scaled by 1000 like path points, then rotated into project
                        // orientation.
                        XYZ xyz = ConvertToXyz(labelNote.X, labelNote.Y, svgOrigin, elevation, 1000);
                        xyz = transform.OfPoint(xyz);
                        ElementId id = textNoteType != null ? textNoteType.Id : null;
                        // Without a created text style the document's default text type is used,
                        // so labels are always placed.
                        if (textNoteType == null)
                            id = doc.GetDefaultElementTypeId(ElementTypeGroup.TextNoteType);

                        TextNote tn = TextNote.Create(doc, labelV.Id, xyz, labelNote.Text, id);
                        tn.HorizontalAlignment = HorizontalTextAlignment.Left;
                        if (group.Layer == "BT_copyright")
                        {
                            tn.Width = 3;
                        }
                        createdElements.Add(tn.Id);

                        progressForm.Increment(1);
                    }
                }

                //group generated elements
                if (createdElements.Count > 0)
                {
                    // Grouping happens inside the same transaction; with no created elements
                    // NewGroup is skipped.
                    Autodesk.Revit.DB.Group groupOfElements = doc.Create.NewGroup(createdElements);
                    groupOfElements.GroupType.Name = LocalizedStrings.Map + "_" + Guid.NewGuid();
                }

                // The form is closed before Commit so any failure dialog during commit is not
                // hidden behind it.
                progressForm.CloseForm();
                geometryTransaction.Commit();
            }
            finally { geometryTransaction.Dispose(); }
            // The view can only be activated after the transaction is closed.
            app.ActiveUIDocument.ActiveView = labelV;
            return true;
        }

        //create polyline from input points
        private void CreatePolyline(
            Objects.Path path, Objects.Point svgOrigin, Transform transformation,
            Autodesk.Revit.DB.ElementId lineStyle, View view, ICollection<ElementId> elements, double elevation = 0)
        {
            // Start and end points stay Zero if the path has no points; with Closed set, the
            // closing segment is then zero-length and dropped by ModelDetailLine.
            var firstPoint = Autodesk.Revit.DB.XYZ.Zero;
            var lastPoint = Autodesk.Revit.DB.XYZ.Zero;

            //создать линию
            bool first = true;
            IEnumerable<Objects.Point> points = path.GetPoints();
            foreach (Objects.Point p in points)
            {
                XYZ p1 = ConvertToXyz(p, svgOrigin, elevation);
                if (first)
                {
                    firstPoint = p1;
                    first = false;
                }
                else
                {
                    // Each segment runs from the current point back to the previous one; direction
                    // does not matter for display.
                    var modelCurve = ModelDetailLine(doc, transformation.OfPoint(p1), transformation.OfPoint(lastPoint), lineStyle, view);
                    if (modelCurve != null) elements.Add(modelCurve.Id);
                }
                lastPoint = p1;
            }

            //Если элемент замкнутый, закрываем фигуру
            if (path.Closed)
            {
                // A closed path gets one more segment from the last point to the first.
                var modelCurve = ModelDetailLine(doc, transformation.OfPoint(lastPoint), transformation.OfPoint(firstPoint), lineStyle, view);
                if (modelCurve != null) elements.Add(modelCurve.Id);
            }
        }

        // Get rvt color value from input rgb css property 
        private int GetRvtColor(string rgb)
        {
            var rgbArray = rgb.Split(new[] { ',' });
            // Anything other than three comma-separated parts gives 0, which is black in Win32
            // format.
            if (rgbArray.Count() != 3) return 0;
            System.Drawing.Color color = System.Drawing.Color.FromArgb(Convert.ToByte(rgbArray[0]), Convert.ToByte(rgbArray[1]), Convert.ToByte(rgbArray[2]));
            // Win32 color packs red in the low byte, as the TEXT_COLOR parameter expects.
            return System.Drawing.ColorTranslator.ToWin32(color);
        }

        // Create line style
        // если имя стиля будет дублироваться, то будет возвращен id уже созданного стиля
        private ElementId CreateLineStyle(Document doc, string name, string color = "0,0,0", int pen = 1)
        {
            // Line styles are sub-categories of the Lines category; matching is exact and
            // case-sensitive.
            Category linesCategory = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Lines);

            //if this style exist return it
            foreach (Category subcategory in linesCategory.SubCategories)
            {
                if (String.Equals(subcategory.Name, name))
                    return subcategory.GetGraphicsStyle(GraphicsStyleType.Projection).Id;
            }
            Category newSubcategory;
            Transaction transaction = new Transaction(doc);
            try
            {
                transaction.Start("SolveRia - creating line style");
                // NewSubcategory throws if the name is already used, which the loop above
                // prevents.
                newSubcategory = doc.Settings.Categories.NewSubcategory(linesCategory, name);

                var rgbParts = color.Split(new[] { ',' });

                // Color is applied only when it parses into three parts; otherwise the new style
                // keeps the default color.
                if (rgbParts.Length == 3)
                    newSubcategory.LineColor = new Autodesk.Revit.DB.Color(Convert.ToByte(rgbParts[0]), Convert.ToByte(rgbParts[1]), Convert.ToByte(rgbParts[2]));
                // A group without a pen keeps the default line weight.
                if (pen > 0)
                    newSubcategory.SetLineWeight(pen, GraphicsStyleType.Projection);
                transaction.Commit();
            }
            finally { transaction.Dispose(); }
            return newSubcategory.GetGraphicsStyle(GraphicsStyleType.Projection).Id;
        }

        // Create text style
        //если стиль с заданным именем уже есть, будет использоваться тот
        private ElementId CreateTextStyle(Document doc, string name, double height, string fontName = "Arial", string color = "0,0,0", bool bold = false, bool italic = false)
        {
            // An existing type with the same name is reused as-is; its font, size and color are
            // not updated.
            var textNoteType = new FilteredElementCollector(doc)
                .OfClass(typeof(TextNoteType))
                .ToElements()
                .Where(x => x.Name.Equals(name))
                .FirstOrDefault();
            //если стиль с таким именем уже был создан в проекте - используем его
            if (textNoteType != null) return textNoteType.Id;

            //иначе создаем новый стиль
            Autodesk.Revit.DB.Element firstTextNoteType = new FilteredElementCollector(doc)
                .OfClass(typeof(TextNoteType))
                .ToElements()
                .FirstOrDefault();
            TextNoteType newTextNoteType;
            Transaction transaction = new Transaction(doc);
            try
            {
                transaction.Start("SolveRia - creating styles");
                // New types are duplicated from the first text type found, so every parameter not
                // set below is inherited from it.
                newTextNoteType = (TextNoteType)(firstTextNoteType as ElementType).Duplicate(name);
                newTextNoteType.get_Parameter(BuiltInParameter.TEXT_COLOR).Set(GetRvtColor(color));
                newTextNoteType.get_Parameter(BuiltInParameter.TEXT_BACKGROUND).Set(1);
                newTextNoteType.get_Parameter(BuiltInParameter.TEXT_FONT).Set(fontName);
                newTextNoteType.get_Parameter(BuiltInParameter.TEXT_ITALIC).Set(Convert.ToInt16(italic));
                newTextNoteType.get_Parameter(BuiltInParameter.TEXT_WIDTH_SCALE).Set(Utils.ConvertMillimetersToFeet(2));
                newTextNoteType.get_Parameter(BuiltInParameter.TEXT_BOX_VISIBILITY).Set(0);
                newTextNoteType.get_Parameter(BuiltInParameter.LINE_COLOR).Set(0);
                newTextNoteType.get_Parameter(BuiltInParameter.LEADER_LINE_WEIGHT).Set(ElementId.InvalidElementId);
                newTextNoteType.get_Parameter(BuiltInParameter.TEXT_BACKGROUND).Set(1);
                newTextNoteType.get_Parameter(BuiltInParameter.TEXT_BOLD).Set(Convert.ToInt16(bold));
                newTextNoteType.get_Parameter(BuiltInParameter.LINE_WEIGHT_NUMBER).Set(Utils.ConvertMillimetersToFeet(12) / 100);
                // Height is converted through Utils.ConvertMillimetersToFeet; the result is passed to the
                // parameter as stored.
                newTextNoteType.get_Parameter(BuiltInParameter.TEXT_SIZE).Set(Utils.ConvertMillimetersToFeet(height));
                newTextNoteType.get_Parameter(BuiltInParameter.LEADER_LINE_VISIBILITY_TUGH).Set(0);
                transaction.Commit();
            }
            finally { transaction.Dispose(); }
            return newTextNoteType.Id;
        }

        //получить XYZ из экземпляра Point
        private XYZ ConvertToXyz(Objects.Point point, Objects.Point origin, double elevation = 0, int multiply = 1000)
        {
            // Coordinates are taken relative to the map origin, so the origin lands at the
            // project's internal zero. multiply 1000 scales source units before conversion; e.g.
            // 0.5 becomes 500 before ConvertMillimetersToFeet.
            return new XYZ(Utils.ConvertMillimetersToFeet((point.X - origin.X) * multiply),
                Utils.ConvertMillimetersToFeet((point.Y - origin.Y) * multiply), elevation);
        }

        //получить XYZ из координат X и Y
        private XYZ ConvertToXyz(double x, double y, Objects.Point origin, double elevation = 0, int multiply = 1000)
        {
            return new XYZ(Utils.ConvertMillimetersToFeet((x - origin.X) * multiply),
                Utils.ConvertMillimetersToFeet((y - origin.Y) * multiply), elevation);
        }


        //create a new Detail line
        private ModelLine ModelDetailLine(Document doc, XYZ p, XYZ q, ElementId lineStyle, View view)
        {
            // Segments shorter than minLineLength are skipped, since Line.CreateBound rejects
            // points that are too close.
            if (p.DistanceTo(q) < minLineLength)
                return null;

            Line line = Line.CreateBound(p, q);
            // The curve is drawn on the view's sketch plane, so it lies at that view's level; a new
            // plan has none until one is made on its level.
            if (view.SketchPlane == null)
                view.SketchPlane = SketchPlane.Create(doc, view.GenLevel.Id);
            ModelLine ml = doc.Create.NewModelCurve(line, view.SketchPlane) as ModelLine;
            if (lineStyle != null)
                ml.LineStyle = doc.GetElement(lineStyle);
            return ml;
        }


        //create a new view level
        private View CreateViewLevel(string name, double elevation, ViewFamily viewFamily = ViewFamily.FloorPlan, int scale = 200)
        {
            //get list of view plans
            IEnumerable<ViewPlan> viewPlans = from ViewPlan v in new FilteredElementCollector(doc).OfClass(typeof(ViewPlan)) where v.Name == name select v;

            ViewPlan activeView = null;
            Transaction tr = new Transaction(doc);
            try
            {
                tr.Start("SolveRia - create view plan");
                //if view with name exists, get its
                if (viewPlans.Count() > 0)
                    activeView = viewPlans.FirstOrDefault();
                //else create new
                else
                    activeView = CreateView(name, elevation, scale);

                //this action won't let show "Revit clone changes" window
                Parameter underlayElevation = activeView.get_Parameter(BuiltInParameter.PLAN_VIEW_UNDERLAY_ELEVATION);
                // The underlay parameter is set on both reused and new views.
                if (underlayElevation != null) underlayElevation.Set(1);
                tr.Commit();
            }
            finally { tr.Dispose(); }

            return activeView;
        }

        //create a new plan
        private ViewPlan CreateView(string name, double elevation, int scale)
        {
            //get view family type FloorPlan
            ViewFamilyType viewFamilyType = (from ViewFamilyType v in
                                                 new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType))
                                             where v.ViewFamily == ViewFamily.FloorPlan select v).First();
            //get level
            Autodesk.Revit.DB.Level level = (from Autodesk.Revit.DB.Level l in new FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.Level))
                                             where l.Elevation == elevation && l.Name == name select l).FirstOrDefault();

            //if level doesn't exist, create it
            if (level == null)
                level = CreateLevel(name, elevation);


            //create new plan
            ViewPlan newPlan = ViewPlan.Create(doc, viewFamilyType.Id, level.Id);
            // Renaming throws if another view already has this name; CreateViewLevel only reaches
            // here when none was found.
            newPlan.Name = name;
            newPlan.Scale = scale;
            //no view template
            newPlan.ViewTemplateId = ElementId.InvalidElementId;
            //show section boxes
            newPlan.SetCategoryHidden(doc.Settings.Categories.get_Item(BuiltInCategory.OST_SectionBox).Id, false);
            return newPlan;
        }

        //create a new level
        private Autodesk.Revit.DB.Level CreateLevel(string name, double elevation)
        {
            var level = Autodesk.Revit.DB.Level.Create(doc, elevation);
            if (null == level)
                throw new Exception(LocalizedStrings.ErrLevelCreated);
            level.Name = name;
            return level;
        }

        //dispose method
        public void Dispose()
        {
            if (progressForm != null)
                progressForm.Close();
            if (progressForm != null && !progressForm.IsDisposed)
                progressForm.Dispose();
        }

        private void PlaceOrthoImage(SvgImage image, Objects.Group group, Objects.Point origin, Document doc, View view, double elevation = 0)
        {
            var imageFilePath = image.ImageFilePath;

            Objects.Point translation = group.GetTranslation();
            // No translate gives (0,0), so the image is placed relative to the map origin.
            if (translation == null)
                translation = new Objects.Point();
            double rotation = group.GetRotation(); //Rotation is in radians
            double scaleX = 1;
            double scaleY = 1;
            Objects.Point scale = group.GetScale();
            // Without a scale() both factors stay 1, so the image keeps its own width and height.
            if (scale != null)
            {
                scaleX = scale.X;
                scaleY = scale.Y;
            }
            ProjectPosition projectPosition = doc.ActiveProjectLocation.GetProjectPosition(XYZ.Zero);
            double angle = projectPosition.Angle;
            Transform transform = Transform.CreateRotation(
                Autodesk.Revit.DB.XYZ.BasisZ,
                -angle);

            // Translation is in meters, unlike path points, which are multiplied by 1000 first.
            XYZ position = transform.OfPoint(new XYZ(
                Utils.ConvertMetersToFeet((translation.X - origin.X)),
                Utils.ConvertMetersToFeet((translation.Y - origin.Y)),
                elevation));


            ImageImportOptions importOptions = new ImageImportOptions();
            importOptions.RefPoint = position;
            Element imageInstance = null;
            var imported = doc.Import(imageFilePath, importOptions, view, out imageInstance);
            if (imported)
            {
                // Abs drops a negative scale, so mirrored images are placed unmirrored.
                imageInstance.get_Parameter(BuiltInParameter.IMPORT_EXPORT_SCALE_X).Set(Math.Abs(Utils.ConvertMetersToFeet(image.Width * scaleX)));
                imageInstance.get_Parameter(BuiltInParameter.IMPORT_EXPORT_SCALE_Y).Set(Math.Abs(Utils.ConvertMetersToFeet(image.Height * scaleY)));
                if (Math.Abs(rotation + angle) > 0)
                {
                    XYZ posOrigin = position;
                    XYZ posEnd = new XYZ(posOrigin.X, posOrigin.Y, posOrigin.Z + 10);
                    Line axis = Line.CreateBound(posOrigin, posEnd);
                    // The axis is a vertical line through the insertion point; the group's angle is
                    // negated and the project angle taken off, as for the lines.
                    imageInstance.Location.Rotate(axis, -rotation - angle);
                }
            }
        }
    }
}
