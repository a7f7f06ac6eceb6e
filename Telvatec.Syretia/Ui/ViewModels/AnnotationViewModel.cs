/*
 * Wraps one DocumentAnnotation as a bindable view model. Each wrapper property writes straight
 * into the annotation and raises a named notification. The OnPropertyChanged override follows
 * every named notification with a null-name one, so derived values such as Image, PolygonPoints
 * and PolygonPath are re-read after any change. Image browsing and clearing go through the
 * injected DocumentVersionLogic, with the last-used folder kept in the settings. The border
 * outline is built in two steps: PolygonPoints places the vertices for BorderShape, and
 * PolygonPath rounds each corner by CornerRadius.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Ninject;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;

namespace Telvatec.Syretia.Ui.ViewModels
{
    public class AnnotationViewModel : ViewModelBase
    {
        /// <summary>
        /// The wrapped model that every wrapper property reads and writes; replacing it through
        /// Annotation refreshes all bindings at once.
        /// </summary>
        private DocumentAnnotation _annotation;
        /// <summary>
        /// Held only in this view model, not in the annotation; the Text setter resets it.
        /// </summary>
        private bool _editText;

        /// <summary>
        /// Filled by Ninject property injection after construction, so the constructor must not
        /// touch this or the other injected services; they are first used when a command runs.
        /// </summary>
        [Inject]
        public ISettingsManager SettingsManager { get; set; }

        [Inject]
        public IDialogService DialogService { get; set; }

        [Inject]
        public IDocumentVersionLogic DocumentVersionLogic { get; set; }

        public DocumentAnnotation Annotation
        {
            get => _annotation;
            set
            {
                if (SetProperty(ref _annotation, value))
                {
                    // A null property name tells WPF bindings that every property changed, so
                    // swapping the annotation re-reads all wrappers.
                    OnPropertyChanged((string)null);
                }
            }
        }

        public bool ReadOnly { get; }

        /// <summary>
        /// Installed font families from System.Drawing, offered as the choices for Font.
        /// </summary>
        public System.Drawing.FontFamily[] Fonts { get; } = System.Drawing.FontFamily.Families;

        public AnnotationViewModel(DocumentAnnotation annotation, bool readOnly = false)
        {
            Annotation = annotation;
            ReadOnly = readOnly;
            // The can-execute state of the two clear-colour commands is refreshed by the
            // BorderColor and BackgroundColor setters through RaiseCanExecuteChanged.
            ClearBorderColorCommand = new DirectCommand(_ => BorderColor = null, _ => BorderColor != null);
            ClearBackgroundColorCommand = new DirectCommand(_ => BackgroundColor = null, _ => BackgroundColor != null);
            // Enabled only while the original image path has a file name; BrowseImage and
            // ClearImage re-announce this command after they change the image.
            ClearImageCommand = new RelayCommand(ClearImage, _ => !ImageFileName.IsNullOrEmpty());
            BrowseImageCommand = new RelayCommand(BrowseImage, null);
        }

        private void BrowseImage(object a)
        {
            OpenFileDialogSettings settings = new OpenFileDialogSettings
            {
                InitialDirectory = (string)SettingsManager.Settings.RecentAnnotationImagePath,
                CheckFileExists = true,
                Filter = new[] { "png", "jpg", "jpeg", "tif", "tiff", "gif", "bmp" }
            };

            var result = DialogService.ShowOpenFileDialog(settings);
            // The dialog returns a nullable bool, so both a false and a null result count as a
            // cancel and leave settings and image untouched.
            if (result != true)
            {
                return;
            }
            // The folder is stored only after a confirmed pick, so the next dialog opens where
            // this one ended.
            SettingsManager.Settings.RecentAnnotationImagePath.Value = Path.GetDirectoryName(settings.FileName);
            DocumentVersionLogic.UpdateAnnotationImage(Annotation, settings.FileName);
            RaisePropertyChanged("ImageFileName");
            RaisePropertyChanged("ClearImageCommand");
        }

        private void ClearImage(object a)
        {
            // The delete goes through DocumentVersionLogic rather than a plain field reset, so the
            // image change happens there.
            DocumentVersionLogic.DeleteAnnotationImage(Annotation);
            RaisePropertyChanged("ImageFileName");
            RaisePropertyChanged("ClearImageCommand");
        }

        /// <summary>
        /// Like the wrappers below, the setter returns early on an unchanged value, so no
        /// notification is raised; otherwise it writes into Annotation and raises its own name.
        /// </summary>
        public Guid Id
        {
            get => Annotation.Id;
            set
            {
                if (Annotation.Id == value)
                {
                    return;
                }
                Annotation.Id = value;
                RaisePropertyChanged("Id");
            }
        }

        /// <summary>
        /// Only the name part of OriginalImagePath, without its folder; ClearImageCommand uses it
        /// to decide whether there is anything to clear.
        /// </summary>
        public string ImageFileName => Path.GetFileName(Annotation.OriginalImagePath);

        public double BorderThickness
        {
            get => Annotation.BorderThickness;
            set
            {
                if (Annotation.BorderThickness == value)
                {
                    return;
                }
                Annotation.BorderThickness = value;
                RaisePropertyChanged("BorderThickness");
            }
        }

        public ShapeEnum BorderShape
        {
            get => Annotation.BorderShape;
            set
            {
                if (Annotation.BorderShape == value)
                {
                    return;
                }
                Annotation.BorderShape = value;
                RaisePropertyChanged("BorderShape");
            }
        }

        public double CornerRadius
        {
            get => Annotation.CornerRadius;
            set
            {
                if (Annotation.CornerRadius == value)
                {
                    return;
                }
                Annotation.CornerRadius = value;
                RaisePropertyChanged("CornerRadius");
            }
        }

        public double Padding
        {
            get => Annotation.Padding;
            set
            {
                if (Annotation.Padding == value)
                {
                    return;
                }
                Annotation.Padding = value;
                RaisePropertyChanged("Padding");
            }
        }

        /// <summary>
        /// Null means no border colour, as BorderColorDefined shows, so this setter also refreshes
        /// that flag and the clear command's enabled state.
        /// </summary>
        public string BorderColor
        {
            get => Annotation.BorderColor;
            set
            {
                if (string.Equals(Annotation.BorderColor, value))
                {
                    return;
                }
                Annotation.BorderColor = value;
                RaisePropertyChanged("BorderColor");
                RaisePropertyChanged("BorderColorDefined");
                ClearBorderColorCommand.RaiseCanExecuteChanged();
            }
        }

        public string Name
        {
            get => Annotation.Name;
            set
            {
                if (string.Equals(Annotation.Name, value))
                {
                    return;
                }
                Annotation.Name = value;
                RaisePropertyChanged("Name");
            }
        }

        public string Text
        {
            get => Annotation.Text;
            set
            {
                if (string.Equals(Annotation.Text, value))
                {
                    return;
                }
                // Any real text change ends edit mode before the new text is stored.
                EditText = false;
                Annotation.Text = value;
                RaisePropertyChanged("Text");
            }
        }

        public HorizontalTextAlignment HorizontalAlignment
        {
            get => Annotation.HorizontalAlignment;
            set
            {
                if (Annotation.HorizontalAlignment == value)
                {
                    return;
                }
                Annotation.HorizontalAlignment = value;
                RaisePropertyChanged("HorizontalAlignment");
            }
        }

        public VerticalTextAlignment VerticalAlignment
        {
            get => Annotation.VerticalAlignment;
            set
            {
                if (Annotation.VerticalAlignment == value)
                {
                    return;
                }
                Annotation.VerticalAlignment = value;
                RaisePropertyChanged("VerticalAlignment");
            }
        }

        public string Font
        {
            get => Annotation.Font;
            set
            {
                if (string.Equals(Annotation.Font, value))
                {
                    return;
                }
                Annotation.Font = value;
                RaisePropertyChanged("Font");
            }
        }

        public double FontSize
        {
            get => Annotation.FontSize;
            set
            {
                if (Annotation.FontSize == value)
                {
                    return;
                }
                Annotation.FontSize = value;
                RaisePropertyChanged("FontSize");
            }
        }

        /// <summary>
        /// A fixed 1.3 factor over FontSize, for example 10 becomes 13.
        /// </summary>
        public double ModifiedFontSize => FontSize * 1.3;

        public int LineSpacingFactor
        {
            // The annotation stores a fraction and the view model shows a percent, for example 1.2
            // becomes 120; the int cast truncates, so 1.155 shows as 115.
            get => (int)(Annotation.LineSpacingFactor * 100);
            set
            {
                // The reverse conversion, for example 120 becomes 1.2, and it is compared before
                // storing so an unchanged value raises nothing.
                double spacing = value / 100d;
                if (Annotation.LineSpacingFactor == spacing)
                {
                    return;
                }
                Annotation.LineSpacingFactor = spacing;
                RaisePropertyChanged("LineSpacingFactor");
            }
        }

        public string TextColor
        {
            get => Annotation.TextColor;
            set
            {
                if (string.Equals(Annotation.TextColor, value))
                {
                    return;
                }
                Annotation.TextColor = value;
                RaisePropertyChanged("TextColor");
            }
        }

        /// <summary>
        /// Null again means undefined, and it drives BackgroundColorDefined, the clear command and
        /// whether PolygonPoints draws anything.
        /// </summary>
        public string BackgroundColor
        {
            get => Annotation.BackgroundColor;
            set
            {
                if (string.Equals(Annotation.BackgroundColor, value))
                {
                    return;
                }
                Annotation.BackgroundColor = value;
                RaisePropertyChanged("BackgroundColor");
                RaisePropertyChanged("BackgroundColorDefined");
                ClearBackgroundColorCommand.RaiseCanExecuteChanged();
            }
        }

        public string Handle
        {
            get => Annotation.Handle;
            set
            {
                if (string.Equals(Annotation.Handle, value))
                {
                    return;
                }
                Annotation.Handle = value;
                RaisePropertyChanged("Handle");
            }
        }

        public double X
        {
            get => Annotation.X;
            set
            {
                if (Annotation.X == value)
                {
                    return;
                }
                Annotation.X = value;
                RaisePropertyChanged("X");
            }
        }

        public double Y
        {
            get => Annotation.Y;
            set
            {
                if (Annotation.Y == value)
                {
                    return;
                }
                Annotation.Y = value;
                RaisePropertyChanged("Y");
            }
        }

        public double Z
        {
            get => Annotation.Z;
            set
            {
                if (Annotation.Z == value)
                {
                    return;
                }
                Annotation.Z = value;
                RaisePropertyChanged("Z");
            }
        }

        public double Nx
        {
            get => Annotation.Nx;
            set
            {
                if (Annotation.Nx == value)
                {
                    return;
                }
                Annotation.Nx = value;
                RaisePropertyChanged("Nx");
            }
        }

        public double Ny
        {
            get => Annotation.Ny;
            set
            {
                if (Annotation.Ny == value)
                {
                    return;
                }
                Annotation.Ny = value;
                RaisePropertyChanged("Ny");
            }
        }

        public double Nz
        {
            get => Annotation.Nz;
            set
            {
                if (Annotation.Nz == value)
                {
                    return;
                }
                Annotation.Nz = value;
                RaisePropertyChanged("Nz");
            }
        }

        public double Height
        {
            get => Annotation.Height;
            set
            {
                if (Annotation.Height == value)
                {
                    return;
                }

                // With Uniform on, width is scaled by the same ratio before the height changes,
                // because the ratio needs the old height; for example height 50 to 100 with width
                // 80 gives width 160. A zero current height skips this to avoid a division by
                // zero.
                if (Uniform && Annotation.Height != 0)
                {
                    Annotation.Width = Annotation.Width * (value / Annotation.Height);
                    RaisePropertyChanged("Width");
                }

                Annotation.Height = value;
                RaisePropertyChanged("Height");
            }
        }

        public double Width
        {
            get => Annotation.Width;
            set
            {
                if (Annotation.Width == value)
                {
                    return;
                }

                // The mirror case: width 80 to 40 with height 100 gives height 50, and a zero
                // current width leaves the height alone.
                if (Uniform && Annotation.Width != 0)
                {
                    Annotation.Height = Annotation.Height * (value / Annotation.Width);
                    RaisePropertyChanged("Height");
                }

                Annotation.Width = value;
                RaisePropertyChanged("Width");
            }
        }

        public bool FitToText
        {
            get => Annotation.FitToText;
            set
            {
                if (Annotation.FitToText == value)
                {
                    return;
                }
                Annotation.FitToText = value;
                RaisePropertyChanged("FitToText");
            }
        }

        public double Angle
        {
            get => Annotation.Angle;
            set
            {
                // The C# remainder keeps the sign, so 370 becomes 10 while -30 stays -30 and -390
                // becomes -30.
                value = value % 360;
                if (Annotation.Angle == value)
                {
                    return;
                }
                Annotation.Angle = value;
                RaisePropertyChanged("Angle");
            }
        }

        public bool Uniform
        {
            get => Annotation.Uniform;
            set
            {
                if (Annotation.Uniform == value)
                {
                    return;
                }
                Annotation.Uniform = value;
                RaisePropertyChanged("Uniform");
            }
        }

        public bool BorderColorDefined => BorderColor != null;

        public bool BackgroundColorDefined => BackgroundColor != null;

        public DirectCommand ClearBorderColorCommand { get; }
        public DirectCommand ClearBackgroundColorCommand { get; }

        public RelayCommand ClearImageCommand { get; }
        public RelayCommand BrowseImageCommand { get; }

        public bool HasImage => !Annotation.OriginalImagePath.IsNullOrEmpty();

        /// <summary>
        /// Image copies live in a temporary folder keyed by the annotation's DocumentVersionId,
        /// obtained from the settings manager.
        /// </summary>
        private string ImageDirectory => SettingsManager.GetTempDocumentVersionDirectory(Annotation.DocumentVersionId);

        public string EffectiveImagePath => Path.Combine(ImageDirectory, Annotation.EffectiveImageFileName);

        /// <summary>
        /// Prefers the effective copy in the temporary folder, falls back to the original file, and
        /// gives null when neither file exists.
        /// </summary>
        public string ImagePath
        {
            get
            {
                if (File.Exists(EffectiveImagePath))
                {
                    return EffectiveImagePath;
                }
                return File.Exists(Annotation.OriginalImagePath) ? Annotation.OriginalImagePath : null;
            }
        }

        public ImageSource Image
        {
            get
            {
                string path = ImagePath;
                if (path == null)
                {
                    return null;
                }
                // Each read builds a new bitmap from bytes read in full, so no file handle stays
                // open after the getter returns.
                BitmapImage img = new BitmapImage();
                img.BeginInit();
                img.StreamSource = new MemoryStream(File.ReadAllBytes(path));
                img.EndInit();
                // Freezing makes the bitmap immutable and usable from threads other than the one
                // that created it.
                img.Freeze();
                return img;
            }
        }

        public bool EditText
        {
            get => _editText;
            set => SetProperty(ref _editText, value);
        }

        /// <summary>
        /// Copies a hit result into the model; a null result changes nothing.
        /// </summary>
        public void Apply(AnnotationHit result, bool forceSize = false)
        {
            if (result == null)
            {
                return;
            }
            // Writes go to Annotation directly, not through the wrappers, so the Uniform scaling
            // and the angle remainder are not applied and one null notification at the end
            // replaces the per-property ones.
            Annotation.X = result.Position.X;
            Annotation.Y = result.Position.Y;
            Annotation.Z = result.Position.Z;
            Annotation.Angle = result.Angle;
            Annotation.FontSize = result.FontSize;

            // Elements generated by the command are always considered to be this automatically.
            // If they are imported with an image a width and a height set, we don't want to overwrite it.
            if (Width == 0 || Height == 0 || FitToText || forceSize)
            {
                Annotation.Width = result.Size.X;
                Annotation.Height = result.Size.Y;
            }

            RaisePropertyChanged((string)null);
        }

        /// <summary>
        /// A named change is forwarded first, then a null-name change always follows, so every
        /// property change makes bindings re-read all properties, including the derived geometry
        /// and image.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            if (propertyName != null)
            {
                base.OnPropertyChanged(propertyName);
            }
            base.OnPropertyChanged((string)null);
        }

        /// <summary>
        /// The largest vertex coordinate after PolygonPoints has moved the shape to the origin;
        /// Width, or FallbackWidth when Width is not positive, is the default passed to
        /// MaxOrDefault.
        /// </summary>
        public double PolygonWidth => PolygonPoints.Select(p => p.X).MaxOrDefault(Width > 0 ? Width : FallbackWidth);
        public double PolygonHeight => PolygonPoints.Select(p => p.Y).MaxOrDefault(Height > 0 ? Height : FallbackHeight);

        /// <summary>
        /// Sizes used in place of a width or height that is zero or negative, here and in
        /// PolygonPoints.
        /// </summary>
        public double FallbackWidth => 100;
        public double FallbackHeight => 40;

        public bool HasWidth => Width > 0;
        public bool HasHeight => Height > 0;

        /// <summary>
        /// Gives no points when there is neither image nor border colour nor background colour, so
        /// nothing is outlined.
        /// </summary>
        public PointCollection PolygonPoints
        {
            get
            {
                PointCollection points = new PointCollection();
                if (!HasImage && !BorderColorDefined && !BackgroundColorDefined)
                {
                    return points;
                }
                // The numeric value of BorderShape is taken as the side count; a negative value
                // marks a shape whose first vertex is turned by half a step.
                int numOfSides = (int)BorderShape;
                bool flip = numOfSides < 0;
                numOfSides = Math.Abs(numOfSides);
                double turnStepAngle = 2 * Math.PI / numOfSides;
                // Without the half-step turn the first vertex sits at the top centre; with it, an
                // edge lies across the top instead.
                double startTurn = flip ? turnStepAngle / 2 : 0;
                double requiredScale;
                switch (BorderShape)
                {
                    case ShapeEnum.RectangleInverted:
                    case ShapeEnum.Ellipse:
                        requiredScale = Math.Sqrt(2);
                        break;
                    default:
                        // Scales the vertex radius against the box; for a side count of 4 this is
                        // cos(45°)·√2 = 1, so each vertex lies Width horizontally or Height
                        // vertically from the centre.
                        requiredScale = Math.Cos(Math.PI / numOfSides) * Math.Sqrt(2);
                        break;
                }
                // The radius along each axis, taken from the fallback size when the real one is
                // not positive.
                double scaleW = (Width > 0 ? Width : FallbackWidth) / requiredScale;
                double scaleH = (Height > 0 ? Height : FallbackHeight) / requiredScale;
                for (int turn = 0; turn < numOfSides; turn++)
                {
                    double scaledTurn = startTurn + turn * turnStepAngle;
                    // Vertices go round an ellipse centred at (scaleW, scaleH), starting at the
                    // top and moving clockwise on screen, because y grows downward.
                    points.Add(new Point(scaleW * (1 + Math.Sin(scaledTurn)), scaleH * (1 - Math.Cos(scaledTurn))));
                }
                // Shifts all points by the smallest x and y so that the shape touches the origin;
                // PolygonWidth and PolygonHeight rely on this.
                Vector shift = new Vector(points.Min(p => p.X), points.Min(p => p.Y));
                for (int i = 0; i < points.Count; i++)
                {
                    points[i] = Point.Subtract(points[i], shift);
                }
                return points;
            }
        }

        /// <summary>
        /// Rounds each polygon corner: every pass draws the edge into vertex B, stopping short by
        /// the tangent distance, and then an arc that turns onto the next edge.
        /// </summary>
        public PathGeometry PolygonPath
        {
            get
            {
                PointCollection points = PolygonPoints;
                PathFigure figure = new PathFigure
                {
                    IsClosed = true
                };
                // With fewer than two points the figure stays empty and the geometry draws
                // nothing.
                if (points.Count > 0 && points.Count > 1)
                {
                    for (int index = 0; index < points.Count; index++)
                    {
                        Point pointA = points[(index + points.Count - 1) % points.Count];
                        Point pointB = points[index];
                        Point pointC = points[(index + 1) % points.Count];

                        Vector ab = pointB - pointA;
                        Vector bc = pointC - pointB;

                        // The radius is capped at half the shorter adjacent edge, so arcs at the
                        // two ends of an edge cannot overlap.
                        double corner = Math.Min(Math.Min(ab.Length, bc.Length) / 2, CornerRadius);

                        var angle = Vector.AngleBetween(ab, -bc);
                        // AngleBetween returns degrees for the inner angle at B, and the tangent
                        // distance is corner / tan(angle / 2); a 90° corner with radius 10 gives
                        // tan 45° = 1 and a distance of 10.
                        var shift = corner / (Math.Tan(Math.Abs(angle) / 360 * Math.PI));

                        // straight line but shorter by corner radius start offset
                        LineSegment line1 = new LineSegment(pointA + ab / ab.Length * (ab.Length - shift), true);
                        figure.Segments.Add(line1);

                        bc.Normalize();
                        bc = bc * shift;

                        // The sign of the turn from the incoming edge to the outgoing edge picks
                        // the sweep, so the arc bends the same way as the corner.
                        var rotation = Vector.AngleBetween(ab, bc) > 0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
                        // Equal radii make the arc circular, and it always uses the small arc
                        // because the inner angle is below 180°.
                        ArcSegment arc = new ArcSegment(pointB + bc, new System.Windows.Size(corner, corner), 0, false, rotation, true);

                        figure.Segments.Add(arc);

                        // Set on every pass, the start point ends as the arc end of the last
                        // vertex, which lies on the edge into the first vertex, so the first line
                        // segment starts on the same edge and the closed figure joins up.
                        figure.StartPoint = pointB + bc;
                    }
                }
                return new PathGeometry
                {
                    Figures =
                    {
                        figure
                    }
                };
            }
        }
    }
}
