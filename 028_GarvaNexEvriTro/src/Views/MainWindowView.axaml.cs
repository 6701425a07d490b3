/*
 * Lets the user draw, select, drag and resize rectangular frames over a background image, each
 * frame holding a parameter string that is rendered as wrapped text, a stock photo or a base64
 * logo. The three pointer handlers pick the selected container (the one with Enabled set) and pass
 * it to MouseDownProcessing, MouseMoveProcessing and MouseUpProcessing, which share the MouseDown,
 * Moving, Resizing and ResizeFinished flags. Drawing is layered: BackgroundImage is the scaled
 * background, CurrentImageTemplate adds black frames for the unselected painted containers, and
 * ImageShow is what ImageField displays, with the selection and, after DrawAll, each container's
 * content. The buttons load a JSON template or a background, add, edit, delete or clear
 * containers, and open a preview, each redrawing through DrawAll.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Logging;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using Newtonsoft.Json;
using GarvaNex.Common;
using GarvaNex.UtilCommon;
using GarvaNex.UtilCommon.Services;
using GarvaNex.EvriTro.Models;
using GarvaNex.EvriTro.Services;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GarvaNex.EvriTro.Views
{
    public partial class MainWindowView : Window
    {
        /// <summary>
        /// Every frame on the canvas. The code that selects one first clears Enabled on all the
        /// others, so the handlers act on the first Enabled entry they find.
        /// </summary>
        private List<Container> Containers = new();
        /// <summary>
        /// Background decoded and scaled to ImageField's size; null until an image loads, and the
        /// handlers return early at their null checks while it is null.
        /// </summary>
        private SKBitmap BackgroundImage;
        /// <summary>
        /// Base layer for drags: the background plus black frames for the painted containers that
        /// are not selected. It is rebuilt on each press so live previews can redraw over it
        /// without leaving trails.
        /// </summary>
        private SKBitmap CurrentImageTemplate;
        /// <summary>
        /// Bitmap currently shown in ImageField. DrawAll(false) draws container content on top of
        /// it.
        /// </summary>
        private SKBitmap ImageShow;

        /// <summary>
        /// Pointer position at which the last move step was applied. Each move step measures its
        /// delta from here and then resets it, so deltas never pile up.
        /// </summary>
        private Point MovingStart;
        /// <summary>
        /// True from a press on the selected container until its release is handled; gates the live
        /// preview in MouseMoveProcessing.
        /// </summary>
        private bool MouseDown = false;
        /// <summary>
        /// Drag mode that shifts the whole rectangle; set when a press lands 10 or more units
        /// (Manhattan distance) from the bottom-right corner.
        /// </summary>
        private bool Moving = false;
        /// <summary>
        /// Drag mode that moves only the bottom-right corner; set when a press lands within 10
        /// units (Manhattan distance) of that corner.
        /// </summary>
        private bool Resizing = false;
        /// <summary>
        /// Set when a resize ends. While it is set, the next press within 6 units of the corner, or
        /// a move over the corner, is ignored instead of starting a new drag.
        /// </summary>
        private bool ResizeFinished = false;

        public MainWindowView()
        {
            InitializeComponent();
            // Setup waits for Loaded because it reads ImageField's Width and Height to size the
            // background.
            Loaded += MainWindowView_Loaded;
        }

        private void MainWindowView_Loaded(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Starts with an empty background asset. If it is missing, BackgroundImage stays null
            // and nothing can be drawn until a background is loaded.
            var backgroundUri = new Uri(Constants.EmptyBackground);
            if (!AssetLoader.Exists(backgroundUri))
                return;
            using var stream = AssetLoader.Open(backgroundUri);
            using var bitmap = SKBitmap.Decode(stream);
            // Width and Height are cast to int. The bitmap is sized to the control's layout size,
            // so pointer positions map to pixels one to one.
            var currentWidthImage = (int)ImageField.Width;
            var currentHeightImage = (int)ImageField.Height;
            // The decoded source is disposed when the handler ends; only the resized result is
            // kept.
            BackgroundImage = Common.Functions.ResizeTemplate(bitmap, currentWidthImage, currentHeightImage);
            ImageField.Source = ImageService.ConvertBitmap(BackgroundImage);
            // ImageShow gets its own copy so later drawing on it leaves BackgroundImage untouched.
            ImageShow = BackgroundImage.Copy();
        }

        #region Screen control

        /// <summary>
        /// Selects a frame by hit testing, rebuilds the base layer, outlines the selection in red,
        /// and then hands the press to MouseDownProcessing.
        /// </summary>
        private async void Image_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            try
            {
                if (e.Source is not Visual visual)
                    return;
                var location = e.GetPosition(visual);
                // Each painted container that is hit clears all selections and then selects
                // itself, so when frames overlap the last hit in list order wins. A press that
                // hits nothing leaves the current selection unchanged, and that container still
                // receives the press below.
                foreach (var item in Containers)
                {
                    if (item.Painted && (InContainer(location, item) || InResizeCorner(location, item)))
                    {
                        foreach (var other in Containers)
                            other.Enabled = false;
                        item.Enabled = true;
                    }
                }
                // Drops containers that are neither selected nor finished, such as one that was
                // added but never drawn before another was picked.
                Containers.RemoveAll(item => !item.Enabled && !item.Painted);
                // Rebuilds the base layer from the clean background every time, so a frame that
                // was just deselected gets its black outline here.
                CurrentImageTemplate = BackgroundImage?.Copy();
                if (CurrentImageTemplate == null)
                    return;
                using var surface = SKSurface.Create(new SKImageInfo(CurrentImageTemplate.Width, CurrentImageTemplate.Height));
                var canvas = surface.Canvas;
                canvas.DrawBitmap(CurrentImageTemplate, 0, 0);
                var paint = new SKPaint
                {
                    Color = SKColors.Black,
                    StrokeWidth = 2,
                    Style = SKPaintStyle.Stroke,
                    IsAntialias = true
                };
                foreach (var item in Containers)
                {
                    if (item.Painted && !item.Enabled)
                    {
                        // TemplateX and TemplateY are the left and top edges; BackgroundX and
                        // BackgroundY are the right and bottom edges, in SKRect's left, top,
                        // right, bottom order.
                        var skRectWork = new SKRect(item.TemplateX, item.TemplateY, item.BackgroundX, item.BackgroundY);
                        canvas.DrawRect(skRectWork, paint);
                    }
                }
                using var image = surface.Snapshot();
                CurrentImageTemplate = SKBitmap.FromImage(image);
                ImageField.Source = ImageService.ConvertBitmap(CurrentImageTemplate);

                // The press continues only if some container is selected. After a stray press with
                // no selection, the view keeps the rebuilt base layer.
                var container = Containers.FirstOrDefault(item => item.Enabled);
                if (container == null)
                    return;
                // The red selection outline goes on a copy, so CurrentImageTemplate stays free of
                // it for the drag previews.
                ImageShow = CurrentImageTemplate.Copy();
                using var selectionSurface = SKSurface.Create(new SKImageInfo(ImageShow.Width, ImageShow.Height));
                var selectionCanvas = selectionSurface.Canvas;
                selectionCanvas.DrawBitmap(ImageShow, 0, 0);
                var selectionPaint = new SKPaint
                {
                    Color = SKColors.Red,
                    StrokeWidth = 2,
                    Style = SKPaintStyle.Stroke,
                    IsAntialias = true
                };
                var skRectSelection = new SKRect(container.TemplateX, container.TemplateY, container.BackgroundX, container.BackgroundY);
                selectionCanvas.DrawRect(skRectSelection, selectionPaint);
                using var selectionImage = selectionSurface.Snapshot();
                ImageShow = SKBitmap.FromImage(selectionImage);
                ImageField.Source = ImageService.ConvertBitmap(ImageShow);
                // Runs after all the redrawing, so the drag starts from the state just shown.
                MouseDownProcessing(e, container);
            }
            catch (Exception ex)
            {
                // Logger.Sink may be null when no logging is set up. The message box is shown
                // either way.
                Logger.Sink?.Log(LogEventLevel.Error, "EvriTro", ex, ex.Message);
                await Dialogs.ShowMessageBoxWindow("Error", $"ERROR: {ex.Message}", null, false, 0, null, null, ex);
            }
        }

        private async void Image_PointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            try
            {
                var container = Containers.FirstOrDefault(item => item.Enabled);
                if (container != null)
                {
                    // Finishes the drag or the draw, then DrawAll puts content back on the
                    // resulting ImageShow, because the intermediate redraws only drew outlines.
                    MouseUpProcessing(e, container);
                    DrawAll();
                }
            }
            catch (Exception ex)
            {
                Logger.Sink?.Log(LogEventLevel.Error, "EvriTro", ex, ex.Message);
                await Dialogs.ShowMessageBoxWindow("Error", $"ERROR: {ex.Message}", null, false, 0, null, null, ex);
            }
        }

        /// <summary>
        /// Runs on every pointer move, whether or not a button is down. MouseMoveProcessing tells a
        /// hover apart from a drag by the flags.
        /// </summary>
        private async void Image_PointerMoved(object? sender, PointerEventArgs e)
        {
            try
            {
                var container = Containers.FirstOrDefault(item => item.Enabled);
                if (container != null)
                    MouseMoveProcessing(e, container);
            }
            catch (Exception ex)
            {
                Logger.Sink?.Log(LogEventLevel.Error, "EvriTro", ex, ex.Message);
                await Dialogs.ShowMessageBoxWindow("Error", $"ERROR: {ex.Message}", null, false, 0, null, null, ex);
            }
        }

        #endregion
        #region Images processing

        /// <summary>
        /// Handles three cases in order. A draw or resize in progress updates the bottom-right
        /// corner, snapping to the field edges. A move in progress shifts the whole rectangle,
        /// snapping to the edges and to the left edges of other frames. With no button down, it
        /// only sets the cursor.
        /// </summary>
        private void MouseMoveProcessing(PointerEventArgs e, Container container)
        {
            if (e.Source is not Visual visual || container == null)
                return;
            var location = e.GetPosition(visual);

            // Right after a resize, hovering on the corner does nothing, so the handle is not
            // picked up again at once. Any other position clears the flag.
            if (ResizeFinished && InResizeCorner(location, container))
                return;
            ResizeFinished = false;

            // A container that is not yet painted is being drawn for the first time; together with
            // Resizing, this shares the corner-dragging path.
            if (!container.Painted || Resizing)
            {
                if (MouseDown)
                {
                    var minX = 0;
                    var minY = 0;
                    var maxWidthBackground = (float)ImageField.Width;
                    var maxHeightBackground = (float)ImageField.Height;
                    // Snap distance in layout units: a pointer closer than 3 to a field edge is
                    // treated as on it.
                    var diff = 3f;

                    // Example with a field 600 wide: pointer at x 598.5 gives |598.5 - 600| = 1.5
                    // < 3, so the right edge becomes 600. Near x 0 it sets the left edge to 0
                    // instead, and the right edge keeps its value.
                    if (Math.Abs(location.X - maxWidthBackground) < diff)
                        container.BackgroundX = maxWidthBackground;
                    else if (Math.Abs(location.X - minX) < diff)
                        container.TemplateX = minX;
                    else if (Resizing)
                        container.BackgroundX = (float)location.X;
                    else if (!container.Painted)
                        container.BackgroundX = (float)location.X;

                    // Same rule for the vertical axis, against the field height and the top edge.
                    if (Math.Abs(location.Y - maxHeightBackground) < diff)
                        container.BackgroundY = maxHeightBackground;
                    else if (Math.Abs(location.Y - minY) < diff)
                        container.TemplateY = minY;
                    else if (Resizing)
                        container.BackgroundY = (float)location.Y;
                    else if (!container.Painted)
                        container.BackgroundY = (float)location.Y;
                    // Clamps the rectangle into the field even when the pointer is outside it.
                    container.TemplateX = Math.Max(0, container.TemplateX);
                    container.TemplateY = Math.Max(0, container.TemplateY);
                    container.BackgroundX = Math.Min(maxWidthBackground, container.BackgroundX);
                    container.BackgroundY = Math.Min(maxHeightBackground, container.BackgroundY);

                    // Draws over a fresh copy of the base layer each time, so only the current
                    // outline shows and earlier outlines are cleared.
                    ImageShow = CurrentImageTemplate?.Copy();
                    if (ImageShow == null)
                        return;
                    using var surface = SKSurface.Create(new SKImageInfo(ImageShow.Width, ImageShow.Height));
                    var canvas = surface.Canvas;
                    canvas.DrawBitmap(ImageShow, 0, 0);
                    var paint = new SKPaint
                    {
                        Color = SKColors.LightSlateGray,
                        StrokeWidth = 1,
                        Style = SKPaintStyle.Stroke,
                        IsAntialias = true
                    };
                    // Light slate-gray thin outline for the draw or resize preview, unlike the
                    // black final frame.
                    var skRectWork = new SKRect(container.TemplateX,
                        container.TemplateY,
                        container.BackgroundX,
                        container.BackgroundY);
                    canvas.DrawRect(skRectWork, paint);
                    using var image = surface.Snapshot();
                    ImageShow = SKBitmap.FromImage(image);
                    ImageField.Source = ImageService.ConvertBitmap(ImageShow);
                    return;
                }
            }

            if (Moving && MouseDown)
            {
                var minX = 0;
                var minY = 0;
                var maxWidthBackground = (float)ImageField.Width;
                var maxHeightBackground = (float)ImageField.Height;
                var diff = 3f;

                // Deltas are truncated to whole units, so a move of less than one unit in a step
                // is dropped and the frame stays on integer offsets.
                var deltaX = (int)(location.X - MovingStart.X);
                var deltaY = (int)(location.Y - MovingStart.Y);

                // Snaps to the left edge. Example: TemplateX 5 and deltaX -3 gives |2| < 3, so
                // deltaX becomes 0 - 5 = -5 and the frame lands at x 0. Otherwise it checks
                // whether the right edge would come within 3 of the field width.
                if (Math.Abs(container.TemplateX + deltaX) < diff)
                    deltaX = (int)(minX - container.TemplateX);
                else if (Math.Abs(container.BackgroundX + deltaX - maxWidthBackground) < diff)
                    deltaX = (int)(maxWidthBackground - container.BackgroundX);

                // Same snapping for the top edge against 0 and the bottom edge against the field
                // height.
                if (Math.Abs(container.TemplateY + deltaY - minY) < diff)
                    deltaY = (int)(minY - container.TemplateY);
                else if (Math.Abs(container.BackgroundY + deltaY - maxHeightBackground) < diff)
                    deltaY = (int)(maxHeightBackground - container.BackgroundY);

                // All four edges shift by the same amount, so the width and height are preserved.
                container.BackgroundX += deltaX;
                container.TemplateX += deltaX;
                container.TemplateY += deltaY;
                container.BackgroundY += deltaY;

                // Resets the reference point so the next move event measures only its own offset.
                MovingStart = location;

                // Width is taken before alignment so the frame can be re-anchored without changing
                // its size.
                var widthWork = container.BackgroundX - container.TemplateX;
                // Aligns to another unselected frame whose left edge is strictly within 2 units.
                // Example: another frame at x 120 and this one at 121.5 moves to 120, with its
                // right edge set to 120 plus the saved width.
                var another = Containers.FirstOrDefault(item => !item.Enabled &&
                        container.TemplateX > item.TemplateX - 2 &&
                        container.TemplateX < item.TemplateX + 2);
                // Only the x axis is aligned to other frames; y is left as the edge snapping set
                // it.
                if (another != null)
                {
                    container.TemplateX = another.TemplateX;
                    container.BackgroundX = another.TemplateX + widthWork;
                }

                // The move preview also starts from the base layer, so the selection's red outline
                // and content disappear until release.
                ImageShow = CurrentImageTemplate?.Copy();
                if (ImageShow == null)
                    return;
                using var surface = SKSurface.Create(new SKImageInfo(ImageShow.Width, ImageShow.Height));
                var canvas = surface.Canvas;
                canvas.DrawBitmap(ImageShow, 0, 0);
                var paint = new SKPaint
                {
                    Color = SKColors.Gray,
                    StrokeWidth = 1,
                    Style = SKPaintStyle.Stroke,
                    IsAntialias = true
                };
                var paintLine = new SKPaint
                {
                    Color = SKColors.Aqua,
                    StrokeWidth = 1,
                    Style = SKPaintStyle.Stroke,
                    IsAntialias = true
                };
                // Aqua guide lines run across the whole field through all four edges, to help line
                // the frame up with the others.
                canvas.DrawLine(0, container.TemplateY, (int)ImageField.Width, container.TemplateY, paintLine);
                canvas.DrawLine(0, container.BackgroundY, (int)ImageField.Width, container.BackgroundY, paintLine);
                canvas.DrawLine(container.TemplateX, 0, container.TemplateX, (int)ImageField.Height, paintLine);
                canvas.DrawLine(container.BackgroundX, 0, container.BackgroundX, (int)ImageField.Height, paintLine);
                var skRectWork = new SKRect(container.TemplateX,
                    container.TemplateY,
                    container.BackgroundX,
                    container.BackgroundY);
                canvas.DrawRect(skRectWork, paint);
                using var image = surface.Snapshot();
                ImageShow = SKBitmap.FromImage(image);
                ImageField.Source = ImageService.ConvertBitmap(ImageShow);
                return;
            }


            // Hover only: sets the cursor to show whether a press would resize or move.
            if (!MouseDown)
            {
                // The corner box reaches 3 units past the corner, while InContainer reaches only
                // 1. Where both hold, the later assignment wins and the cursor shows SizeAll;
                // Cross remains only in the band just beyond the frame.
                if (InResizeCorner(location, container))
                {
                    if (e.Source is Control control)
                        control.Cursor = new Avalonia.Input.Cursor(StandardCursorType.Cross);
                }
                // SizeAll covers the whole rectangle plus a 1-unit margin.
                if (InContainer(location, container))
                {
                    if (e.Source is Control control)
                        control.Cursor = new Avalonia.Input.Cursor(StandardCursorType.SizeAll);
                }
            }
            else
            {
                // Reached with the button down on a painted container that is neither resizing nor
                // moving. It picks a mode with the same 10-unit Manhattan threshold as
                // MouseDownProcessing.
                double diff = Math.Abs(location.X - container.BackgroundX) + Math.Abs(location.Y - container.BackgroundY);
                if (diff < 10)
                {
                    Resizing = true;
                }
                else
                {
                    MovingStart = location;
                    Moving = true;
                }
                MouseDown = true;
            }
        }

        /// <summary>
        /// Ends the current mode. A first draw becomes painted, a move applies its last partial
        /// step, and a resize sets ResizeFinished. Each path then draws the final frame with
        /// DrawFrame.
        /// </summary>
        private void MouseUpProcessing(PointerReleasedEventArgs e, Container container)
        {
            if (e.Source is not Visual visual)
            {
                return;
            }
            var location = e.GetPosition(visual);
            // A container still being drawn is finished here: its right and bottom edges are
            // clamped, and it is marked painted so later presses move or resize it.
            if (!container.Painted)
            {
                // The pointer can leave the field during the drag, so the corner is pulled back
                // inside before it is stored.
                container.BackgroundX = Math.Min(container.BackgroundX, (float)ImageField.Width);
                container.BackgroundY = Math.Min(container.BackgroundY, (float)ImageField.Height);
                // Frames are drawn on a copy of the base layer, so the base layer itself never
                // gets the selected frame.
                ImageShow = CurrentImageTemplate?.Copy();
                DrawFrame(container);
                ImageField.Source = ImageService.ConvertBitmap(ImageShow);
                // Set only after the frame is drawn. From the next press on, this container is hit
                // tested and moved instead of being redrawn from a new corner.
                container.Painted = true;
                MouseDown = false;
            }
            else
            {
                if (Moving)
                {
                    // Adds the offset since the last move event. Earlier offsets were already
                    // applied and MovingStart was reset each time, so only the remainder is added.
                    // This step does not snap.
                    var diffX = (float)(location.X - MovingStart.X);
                    var diffY = (float)(location.Y - MovingStart.Y);
                    container.BackgroundX += diffX;
                    container.TemplateX += diffX;
                    container.TemplateY += diffY;
                    container.BackgroundY += diffY;
                    // ImageShow is given the base layer itself, not a copy. DrawFrame draws onto a
                    // new surface and replaces ImageShow, so the base layer is not changed.
                    ImageShow = CurrentImageTemplate;
                    DrawFrame(container);
                    ImageField.Source = ImageService.ConvertBitmap(ImageShow);
                    MouseDown = false;
                    Moving = false;
                }
                else
                {
                    if (Resizing)
                    {
                        // Makes the next press within 6 units or hover on the corner do nothing,
                        // so the release is not followed at once by a second resize.
                        ResizeFinished = true;
                        container.BackgroundX = Math.Min(container.BackgroundX, (float)ImageField.Width);
                        container.BackgroundY = Math.Min(container.BackgroundY, (float)ImageField.Height);
                        ImageShow = CurrentImageTemplate;
                        DrawFrame(container);
                        ImageField.Source = ImageService.ConvertBitmap(ImageShow);
                        MouseDown = false;
                        Resizing = false;
                    }
                }
            }
        }

        /// <summary>
        /// Draws the finished look of a frame over ImageShow: light gray guide lines through its
        /// edges across the field, a black 2-unit outline, and a blue handle at the bottom-right
        /// corner. It then shows the result.
        /// </summary>
        private void DrawFrame(Container container)
        {
            if (ImageShow == null)
                return;
            using var surface = SKSurface.Create(new SKImageInfo(ImageShow.Width, ImageShow.Height));
            var canvas = surface.Canvas;
            canvas.DrawBitmap(ImageShow, 0, 0);
            var paint = new SKPaint
            {
                Color = SKColors.LightGray,
                StrokeWidth = 1,
                IsAntialias = true,
                Style = SKPaintStyle.Stroke
            };
            var skRectWork = new SKRect(container.TemplateX,
                container.TemplateY,
                container.BackgroundX,
                container.BackgroundY);

            // These guide lines span the whole field, so each edge of the selected frame can be
            // compared with the others at a glance.
            canvas.DrawLine(0, container.TemplateY, (float)ImageField.Width, container.TemplateY, paint);
            canvas.DrawLine(0, container.BackgroundY, (float)ImageField.Width, container.BackgroundY, paint);
            canvas.DrawLine(container.TemplateX, 0, container.TemplateX, (float)ImageField.Height, paint);
            canvas.DrawLine(container.BackgroundX, 0, container.BackgroundX, (float)ImageField.Height, paint);


            var framePaint = new SKPaint
            {
                Color = SKColors.Black,
                StrokeWidth = 2,
                IsAntialias = true,
                Style = SKPaintStyle.Stroke
            };
            canvas.DrawRect(skRectWork, framePaint);

            // The handle is stroked 4 units wide, so it shows as a small filled-looking square
            // even though its rectangle is tiny.
            var resizePaint = new SKPaint
            {
                Color = SKColors.Blue,
                StrokeWidth = 4,
                IsAntialias = true,
                Style = SKPaintStyle.Stroke
            };
            // 2 / 2 is integer division and equals 1, so the handle rectangle runs from 1 unit
            // before the corner to 1 unit after it on each axis.
            var skRectResize = new SKRect(container.BackgroundX - 2 / 2, container.BackgroundY - 2 / 2,
                container.BackgroundX + 2 / 2, container.BackgroundY + 2 / 2);
            canvas.DrawRect(skRectResize, resizePaint);

            // Replacing ImageShow here is why callers must set ImageShow to the layer they want to
            // draw on before calling.
            using var image = surface.Snapshot();
            ImageShow = SKBitmap.FromImage(image);
            ImageField.Source = ImageService.ConvertBitmap(ImageShow);
        }

        /// <summary>
        /// Starts a draw, move or resize on the selected container from the press position.
        /// </summary>
        private void MouseDownProcessing(PointerPressedEventArgs e, Container container)
        {
            if (e.Source is not Visual visual)
            {
                return;
            }
            var location = e.GetPosition(visual);

            // For a frame not yet drawn, the press fixes its top-left corner, truncated to whole
            // units, and the drag then moves the bottom-right corner.
            if (!container.Painted)
            {
                container.TemplateX = (int)location.X;
                container.TemplateY = (int)location.Y;
                MouseDown = true;
            }
            else
            {
                // Manhattan distance from the press to the bottom-right corner. Example: a press 4
                // right and 3 below the corner gives 7, which is under 10, so it resizes.
                double diff = Math.Abs(location.X - container.BackgroundX) + Math.Abs(location.Y - container.BackgroundY);
                // Within 6 units right after a resize, the press is consumed and only clears the
                // flag. Outside that range the press falls through and starts a normal drag.
                if (ResizeFinished && diff < 6)
                {
                    ResizeFinished = false;
                    return;
                }
                if (diff < 10)
                {
                    Resizing = true;
                }
                else
                {
                    MovingStart = location;
                    Moving = true;
                }
                // Whichever mode was picked, the press counts as a drag in progress, and any
                // pending ResizeFinished is cleared.
                MouseDown = true;
                ResizeFinished = false;
            }
        }

        /// <summary>
        /// Inclusive hit test with a 1-unit margin on each side of the rectangle. It assumes the
        /// left and top edges are not beyond the right and bottom ones.
        /// </summary>
        private static bool InContainer(Point location, Container container) =>
            location.X >= container.TemplateX - 1 && location.X <= container.BackgroundX + 1 &&
            location.Y >= container.TemplateY - 1 && location.Y <= container.BackgroundY + 1;

        /// <summary>
        /// Strict test for an open box 6 units wide centred on the bottom-right corner, 3 units
        /// each way.
        /// </summary>
        private static bool InResizeCorner(Point location, Container container) =>
            location.X > container.BackgroundX - 3 && location.X < container.BackgroundX + 3 &&
            location.Y > container.BackgroundY - 3 &&
            location.Y < container.BackgroundY + 3;

        #endregion
        #region Button processing

        /// <summary>
        /// Replaces all containers with those from a JSON text file, rebuilds the base layer with
        /// their frames, and renders their content.
        /// </summary>
        private async void LoadTemplateButton_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            try
            {
                // The picker opens in the application folder and shows only .txt files.
                var filter = new FilePickerOpenOptions()
                {
                    Title = "Open Template",
                    AllowMultiple = false,
                    SuggestedStartLocation = await StorageProvider.TryGetFolderFromPathAsync(new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory))),
                    FileTypeFilter = new[] { new FilePickerFileType("text files") { Patterns = new[] { "*.txt" } } }
                };
                var filePath = await Dialogs.DoOpenFileDialogAsync(filter);
                if (filePath == null)
                    return;
                if (!File.Exists(filePath))
                    return;
                // Newtonsoft.Json reads the whole file. Malformed JSON throws and ends in the
                // handler's message box.
                var containerCollection = JsonConvert.DeserializeObject<SerializationContainerCollection>(File.ReadAllText(filePath));
                // The old list is dropped before the null check, so a file that deserializes to
                // null leaves the canvas with no containers.
                Containers = new List<Container>();
                if (containerCollection == null)
                    return;
                // Each serialized entry goes through Container's constructor rather than being
                // used directly.
                foreach (var container in containerCollection.Containers)
                {
                    var item = new Container(container);
                    Containers.Add(item);
                }
                // Without a background the containers stay loaded but nothing is drawn.
                CurrentImageTemplate = BackgroundImage?.Copy();
                if (CurrentImageTemplate == null)
                    return;
                using var surface = SKSurface.Create(new SKImageInfo(CurrentImageTemplate.Width, CurrentImageTemplate.Height));
                var canvas = surface.Canvas;
                canvas.DrawBitmap(CurrentImageTemplate, 0, 0);
                foreach (var container in Containers)
                {
                    if (container.Painted && !container.Enabled)
                    {
                        var paint = new SKPaint
                        {
                            Color = SKColors.Black,
                            StrokeWidth = 2,
                            IsAntialias = true,
                            Style = SKPaintStyle.Stroke
                        };
                        // These frames are inset by the 2-unit stroke width, unlike the frames
                        // drawn on a press, which use the exact edges.
                        var skRectWork = new SKRect(container.TemplateX + paint.StrokeWidth,
                            container.TemplateY + paint.StrokeWidth,
                            container.BackgroundX - paint.StrokeWidth,
                            container.BackgroundY - paint.StrokeWidth);
                        canvas.DrawRect(skRectWork, paint);
                    }
                }
                using var image = surface.Snapshot();
                CurrentImageTemplate = SKBitmap.FromImage(image);
                ImageField.Source = ImageService.ConvertBitmap(CurrentImageTemplate);
                // ImageShow gets a copy so DrawAll's content stays off CurrentImageTemplate.
                ImageShow = CurrentImageTemplate.Copy();
                // Default mode draws over ImageShow, keeping the frames just drawn under the
                // content.
                DrawAll();
            }
            catch (Exception ex)
            {
                Logger.Sink?.Log(LogEventLevel.Error, "EvriTro", ex, ex.Message);
                await Dialogs.ShowMessageBoxWindow("Error", $"ERROR: {ex.Message}", null, false, 0, null, null, ex);
            }
        }

        /// <summary>
        /// Opens the parameter dialog for the selected container, then redraws; nothing happens
        /// when no container is selected.
        /// </summary>
        private async void EditButton_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            try
            {
                var container = Containers.FirstOrDefault(item => item.Enabled);
                if (container == null)
                    return;
                // The dialog's bool result is discarded. Any changes are expected on the container
                // object passed in, and the redraw runs either way.
                _ = await Dialogs.ShowDialogWindow<bool>(new ParametersWindowView(container));
                // update true starts from the bare background, so content rendered from the old
                // parameters does not stay under the new content.
                DrawAll(true);
            }
            catch (Exception ex)
            {
                Logger.Sink?.Log(LogEventLevel.Error, "EvriTro", ex, ex.Message);
                await Dialogs.ShowMessageBoxWindow("Error", $"ERROR: {ex.Message}", null, false, 0, null, null, ex);
            }
        }
        /// <summary>
        /// Creates a selected container with default text settings, opens the parameter dialog for
        /// it, and redraws.
        /// </summary>
        private async void AddButton_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            try
            {
                using var font = new SKFont(SKTypeface.Default, 12);
                // Avalonia's Colors.Black, so the default colour is R, G and B 0; alpha is not
                // stored.
                var color = Colors.Black;

                // Parameters uses the layout DrawAll reads:
                // text;family;size;weight;underline;strikeout;R|G|B. With the defaults that is an
                // empty text, the default family, size 12, its numeric weight, 0, 0 and 0|0|0.
                var item = new Container
                {
                    Enabled = true,
                    Parameters = string.Format("{0};{1};{2};{3};{4};{5};{6}|{7}|{8}",
                        string.Empty,
                        font.Typeface.FamilyName,
                        font.Size,
                        font.Typeface.FontWeight,
                        0,
                        0,
                        color.R,
                        color.G,
                        color.B),
                    BackgroundX = 100,
                    BackgroundY = 100,
                    TemplateX = 0,
                    TemplateY = 100
                };

                // Clears every other selection so the new item is the only one Enabled and the
                // handlers find it.
                foreach (var other in Containers)
                    other.Enabled = false;
                Containers.Add(item);
                // Added before the dialog opens, so the container stays in the list whatever the
                // dialog returns.
                _ = await Dialogs.ShowDialogWindow<bool>(new ParametersWindowView(item));
                DrawAll(true);
            }
            catch (Exception ex)
            {
                Logger.Sink?.Log(LogEventLevel.Error, "EvriTro", ex, ex.Message);
                await Dialogs.ShowMessageBoxWindow("Error", $"ERROR: {ex.Message}", null, false, 0, null, null, ex);
            }
        }
        /// <summary>
        /// Empties the canvas: shows the bare background and discards every container.
        /// </summary>
        private async void ClearButton_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            try
            {
                // Only the displayed image is reset here; CurrentImageTemplate is rebuilt from the
                // background on the next press.
                ImageField.Source = ImageService.ConvertBitmap(BackgroundImage);
                Containers = new List<Container>();
            }
            catch (Exception ex)
            {
                Logger.Sink?.Log(LogEventLevel.Error, "EvriTro", ex, ex.Message);
                await Dialogs.ShowMessageBoxWindow("Error", $"ERROR: {ex.Message}", null, false, 0, null, null, ex);
            }
        }
        /// <summary>
        /// Passes the live list, not a copy, to the preview window.
        /// </summary>
        private async void PreviewButton_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            try
            {
                // Awaited, so the preview closes before the handler ends.
                _ = await Dialogs.ShowDialogWindow<bool>(new PreviewWindowView(Containers));
            }
            catch (Exception ex)
            {
                Logger.Sink?.Log(LogEventLevel.Error, "EvriTro", ex, ex.Message);
                await Dialogs.ShowMessageBoxWindow("Error", $"ERROR: {ex.Message}", null, false, 0, null, null, ex);
            }
        }
        /// <summary>
        /// Deletes the selected container, redraws the frames of the rest on a fresh base layer,
        /// and renders their content.
        /// </summary>
        private async void DeleteButton_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            try
            {
                // Removes every Enabled container; under normal selection that is the single
                // selected one.
                Containers.RemoveAll(item => item.Enabled);
                CurrentImageTemplate = BackgroundImage?.Copy();
                // Draws straight into the bitmap instead of through a surface snapshot.
                using var canvas = new SKCanvas(CurrentImageTemplate);
                foreach (var container in Containers)
                {
                    if (container.Painted && !container.Enabled)
                    {
                        using var paint = new SKPaint
                        {
                            Color = SKColors.Black,
                            StrokeWidth = 2,
                            Style = SKPaintStyle.Stroke,
                            IsAntialias = true
                        };
                        // Inset by the stroke width, the same as when a template is loaded.
                        var skRectWork = new SKRect(container.TemplateX + paint.StrokeWidth,
                            container.TemplateY + paint.StrokeWidth,
                            container.BackgroundX - paint.StrokeWidth,
                            container.BackgroundY - paint.StrokeWidth);
                        canvas.DrawRect(skRectWork, paint);
                    }
                }
                ImageField.Source = ImageService.ConvertBitmap(CurrentImageTemplate);
                // ImageShow and CurrentImageTemplate share one bitmap here. DrawAll(false) copies
                // ImageShow before drawing, so the base layer is not marked with content.
                ImageShow = CurrentImageTemplate;
                DrawAll();
            }
            catch (Exception ex)
            {
                Logger.Sink?.Log(LogEventLevel.Error, "EvriTro", ex, ex.Message);
                await Dialogs.ShowMessageBoxWindow("Error", $"ERROR: {ex.Message}", null, false, 0, null, null, ex);
            }
        }
        /// <summary>
        /// Replaces the background with a user-chosen PNG, JPG or BMP scaled to the field, keeping
        /// the current containers.
        /// </summary>
        private async void LoadBackgroundButton_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            try
            {
                var filter = new FilePickerOpenOptions()
                {
                    Title = "Open Image",
                    AllowMultiple = false,
                    SuggestedStartLocation = await
                        StorageProvider.TryGetFolderFromPathAsync(new Uri(Path.Combine(AppDomain.CurrentDomain
                            .BaseDirectory))),
                    FileTypeFilter = new[]
                    {
                        new FilePickerFileType("image files") {Patterns = new[] {"*.png", "*.jpg", "*.bmp"}}
                    }
                };
                var filePath = await Dialogs.DoOpenFileDialogAsync(filter);
                if (filePath == null)
                    return;
                if (!File.Exists(filePath))
                    return;
                // Reads the whole file into memory and decodes it with SkiaSharp.
                using var bitmap = SKBitmap.Decode(File.ReadAllBytes(filePath));
                var currentWidthImage = (int)ImageField.Width;
                var currentHeightImage = (int)ImageField.Height;
                // Scaled to the field's current size, the same as the startup background, so
                // container coordinates still line up.
                BackgroundImage = Common.Functions.ResizeTemplate(bitmap, currentWidthImage, currentHeightImage);
                ImageField.Source = ImageService.ConvertBitmap(BackgroundImage);
                ImageShow = BackgroundImage.Copy();
                // Content is redrawn over the new background only when containers exist; the
                // frames are not drawn until the next press.
                if (Containers.Count > 0)
                    DrawAll();
            }
            catch (Exception ex)
            {
                Logger.Sink?.Log(LogEventLevel.Error, "EvriTro", ex, ex.Message);
                await Dialogs.ShowMessageBoxWindow("Error", $"ERROR: {ex.Message}", null, false, 0, null, null, ex);
            }
        }

        #endregion

        /// <summary>
        /// Renders every container's content into a copy of the base image and shows it. Each
        /// container is treated as plain text, the photo asset, a base64 logo, or text with
        /// substituted tokens, chosen by its parameter string.
        /// </summary>
        private void DrawAll(bool? update = false)
        {
            SKBitmap temp;
            // update true starts from the clean background, for a full re-render after parameters
            // change. Otherwise it draws over ImageShow, keeping the frames and selection already
            // shown.
            if (update ?? false)
            {
                if (BackgroundImage == null)
                    return;
                temp = BackgroundImage.Copy();
            }
            else
            {
                if (ImageShow == null)
                    return;
                // Always works on a copy, so the source bitmap, which can be CurrentImageTemplate
                // itself, is never drawn into.
                temp = ImageShow.Copy();
            }
            using var canvas = new SKCanvas(temp);

            // Content is inset 2 units inside each frame so it does not cover the frame's 2-unit
            // stroke.
            var margin = 2;
            foreach (var container in Containers)
            {
                // Example: a frame from (10,20) to (110,70) gives a content area from (12,22) to
                // (108,68), 96 by 46.
                var skRectWork = new SKRect(container.TemplateX + margin,
                    container.TemplateY + margin,
                    container.BackgroundX - margin,
                    container.BackgroundY - margin);

                // Without any '%' the string is plain text. Containing "%ph" or "%lg" anywhere
                // selects an image; any other '%' string is text with tokens to substitute.
                if (!container.Parameters.Contains('%'))
                {
                    // Fields: 0 text, 1 font family, 2 size, 3 weight, 4 underline, 5 strikeout, 6
                    // R|G|B.
                    var paramArray = container.Parameters.Split(';');

                    var font = new SKFont(SKTypeface.Default, 12);
                    var color = SKColors.Black;
                    // Fields 4 and 5 are read before the length check; a missing one counts as off.
                    var underline = paramArray.ElementAtOrDefault(4) == "1";
                    var strikeout = paramArray.ElementAtOrDefault(5) == "1";
                    // The font and colour are applied only when exactly seven fields are present.
                    // Otherwise the text is drawn in the default 12-unit font in black.
                    if (paramArray.Length == 7)
                    {
                        // The stored size is scaled by 0.4 for this canvas. For example, size 12
                        // draws at 4.8.
                        var textSize = (float)(Convert.ToDouble(paramArray[2]) * 0.4);
                        // Accepts a weight name or a number such as 400. If parsing fails, val is
                        // null and the weight is Normal.
                        Enum.TryParse(typeof(SKFontStyleWeight), paramArray[3], out var val);
                        var fontStyleWeight = val is SKFontStyleWeight weight ? weight : SKFontStyleWeight.Normal;
                        font = new SKFont(SKTypeface.FromFamilyName(paramArray[1], fontStyleWeight,
                            SKFontStyleWidth.Normal, SKFontStyleSlant.Upright), textSize);
                        // Three pipe-separated bytes. A value such as 300 makes Convert.ToByte
                        // throw, and the exception reaches the calling handler's catch.
                        var rgbArray = paramArray[6].Split('|');
                        if (rgbArray.Length == 3)
                            color = new SKColor(Convert.ToByte(rgbArray[0]), Convert.ToByte(rgbArray[1]), Convert.ToByte(rgbArray[2]));
                    }

                    // Centre alignment makes x the middle of each line, which the underline and
                    // strikeout code rely on when measuring.
                    using var skPaint = new SKPaint()
                    {
                        Color = color,
                        TextAlign = SKTextAlign.Center,
                        Typeface = font.Typeface,
                        TextSize = font.Size,
                        IsAntialias = true
                    };

                    var text = paramArray[0];
                    var width = skRectWork.Width;
                    // The width is truncated to int before wrapping; each returned entry is drawn
                    // as one line.
                    var lines = Common.Functions.WrapText(skPaint, text, (int)width);

                    var verticalMetrics = skPaint.FontMetrics;
                    // Ascent is negative, so this sum is the full line height. For example, ascent
                    // -10 and descent 3 give 13.
                    var lineHeight = verticalMetrics.Descent - verticalMetrics.Ascent;
                    var verticalIntervalFactor = 0.1f;
                    // Adds the 0.1 gap between lines and removes it after the last. For 2 lines of
                    // 13: 2 × 13.1 - 0.1 = 26.1.
                    var linesHeight = (lines.Count * (lineHeight + verticalIntervalFactor)) - verticalIntervalFactor;
                    // Baseline of the first line, placed so the block is centred vertically. With
                    // MidY 50 and the numbers above: 50 - 13.05 + 10 = 46.95.
                    var top = skRectWork.MidY - (linesHeight / 2f) - verticalMetrics.Ascent;

                    for (var i = 0; i < lines.Count; i++)
                    {
                        // The lines step by lineHeight alone, so the second baseline in the
                        // example is 59.95, without the 0.1 gap used for centring.
                        float x = skRectWork.MidX;
                        float y = top + (i * lineHeight);

                        canvas.DrawText(lines[i], x, y, skPaint);

                        if (underline)
                        {
                            // The underline sits at the descent below the baseline. It uses the
                            // font's thickness, or 1 if the font gives none.
                            float underlineOffset = y + verticalMetrics.Descent;
                            float underlineThickness = verticalMetrics.UnderlineThickness ?? 1f;

                            using var underlinePaint = new SKPaint()
                            {
                                Color = color,
                                StrokeWidth = underlineThickness,
                                IsStroke = true
                            };
                            // Measured per line so the underline matches that line's own centred
                            // width.
                            float textWidth = skPaint.MeasureText(lines[i]);
                            canvas.DrawLine(x - textWidth / 2f, underlineOffset, x + textWidth / 2f, underlineOffset, underlinePaint);
                        }

                        if (strikeout)
                        {
                            // The strikeout is drawn half the x-height above the baseline, through
                            // the middle of the lowercase letters.
                            var offset = y - verticalMetrics.XHeight / 2f;
                            var thickness = verticalMetrics.StrikeoutThickness ?? 1f;
                            using var strikeoutPaint = new SKPaint()
                            {
                                Color = color,
                                StrokeWidth = thickness,
                                IsStroke = true
                            };
                            var textWidth = skPaint.MeasureText(lines[i]);
                            canvas.DrawLine(x - textWidth / 2, offset, x + textWidth / 2, offset, strikeoutPaint);
                        }
                    }
                    font.Dispose();
                    continue;
                }

                // Draws the photo asset, scaled to the content area and centred; the container is
                // skipped if the asset is missing.
                if (container.Parameters.Contains("%ph"))
                {
                    // Every "%ph" container uses this same asset; the parameter string only
                    // chooses the branch.
                    var photoUri = new Uri(Constants.TemplateImage);
                    if (!AssetLoader.Exists(photoUri))
                        continue;
                    using var photoStream = AssetLoader.Open(photoUri);
                    using var photoBitmap = SKBitmap.Decode(photoStream);
                    // Scaled to the content area. The offsets below centre the result whatever
                    // size it comes back at.
                    using var photoImage = Common.Functions.ResizeTemplate(photoBitmap, skRectWork.Width, skRectWork.Height);
                    // Example: a 96-wide area and a 60-wide image give Left + 18.
                    var photoLocationX = skRectWork.Left + (skRectWork.Width - photoImage.Width) / 2;
                    var photoLocationY = skRectWork.Top + (skRectWork.Height - photoImage.Height) / 2;
                    canvas.DrawBitmap(photoImage, photoLocationX, photoLocationY);
                    continue;
                }

                // The logo is read from the second ';' field as base64.
                if (container.Parameters.Contains("%lg"))
                {
                    // Needs at least two ';' fields; otherwise the index throws and the calling
                    // handler's catch reports it.
                    var base64 = container.Parameters.Split(';')[1];
                    var logoBitmap = Common.Functions.Base64ToBitmap(base64);
                    if (logoBitmap == null)
                        return;
                    // Centred the same way as the photo.
                    using var logoImage = Common.Functions.ResizeTemplate(logoBitmap, skRectWork.Width, skRectWork.Height);
                    var logoLocationX = skRectWork.Left + (skRectWork.Width - logoImage.Width) / 2;
                    var logoLocationY = skRectWork.Top + (skRectWork.Height - logoImage.Height) / 2;
                    canvas.DrawBitmap(logoImage, logoLocationX, logoLocationY);
                    continue;
                }
                {
                    // Same field layout and font rules as the plain-text branch.
                    var paramArray = container.Parameters.Split(';');

                    var font = new SKFont(SKTypeface.Default, 12);
                    var color = SKColors.Black;
                    var underline = paramArray.ElementAtOrDefault(4) == "1";
                    var strikeout = paramArray.ElementAtOrDefault(5) == "1";
                    if (paramArray.Length == 7)
                    {
                        var textSize = (float)(Convert.ToDouble(paramArray[2]) * 0.4);
                        Enum.TryParse(typeof(SKFontStyleWeight), paramArray[3], out var val);
                        var fontStyleWeight = val is SKFontStyleWeight weight ? weight : SKFontStyleWeight.Normal;
                        font = new SKFont(SKTypeface.FromFamilyName(paramArray[1], fontStyleWeight,
                            SKFontStyleWidth.Normal, SKFontStyleSlant.Upright), textSize);
                        var rgbArray = paramArray[6].Split('|');
                        if (rgbArray.Length == 3)
                            color = new SKColor(Convert.ToByte(rgbArray[0]), Convert.ToByte(rgbArray[1]), Convert.ToByte(rgbArray[2]));
                    }

                    var text = paramArray[0];
                    // Each token is replaced with a fixed literal string, so the layout shows text
                    // of a realistic length instead of the raw tokens.
                    text = text.Replace("%ln", "Иванов");
                    text = text.Replace("%fn", "Иван");
                    text = text.Replace("%mn", "Иванович");
                    text = text.Replace("%lift", "A8");
                    // From here the drawing matches the plain-text branch, but uses the
                    // substituted text.
                    using var skPaint = new SKPaint()
                    {
                        Color = color,
                        TextAlign = SKTextAlign.Center,
                        Typeface = font.Typeface,
                        TextSize = font.Size,
                        IsAntialias = true
                    };

                    var width = skRectWork.Width;
                    // Wrapping uses the substituted text, so the line count can differ from that
                    // of the raw tokens.
                    var lines = Common.Functions.WrapText(skPaint, text, (int)width);

                    var verticalMetrics = skPaint.FontMetrics;
                    var lineHeight = verticalMetrics.Descent - verticalMetrics.Ascent;
                    var verticalIntervalFactor = 0.1f;
                    var linesHeight = (lines.Count * (lineHeight + verticalIntervalFactor)) - verticalIntervalFactor;
                    // Same vertical centring as in the plain-text branch.
                    var top = skRectWork.MidY - (linesHeight / 2f) - verticalMetrics.Ascent;

                    for (var i = 0; i < lines.Count; i++)
                    {
                        float x = skRectWork.MidX;
                        float y = top + (i * lineHeight);

                        canvas.DrawText(lines[i], x, y, skPaint);

                        if (underline)
                        {
                            float underlineOffset = y + verticalMetrics.Descent;
                            float underlineThickness = verticalMetrics.UnderlineThickness ?? 1f;

                            using var underlinePaint = new SKPaint()
                            {
                                Color = color,
                                StrokeWidth = underlineThickness,
                                IsStroke = true
                            };
                            float textWidth = skPaint.MeasureText(lines[i]);
                            canvas.DrawLine(x - textWidth / 2f, underlineOffset, x + textWidth / 2f, underlineOffset, underlinePaint);
                        }

                        if (strikeout)
                        {
                            var offset = y - verticalMetrics.XHeight / 2f;
                            var thickness = verticalMetrics.StrikeoutThickness ?? 1f;
                            using var strikeoutPaint = new SKPaint()
                            {
                                Color = color,
                                StrokeWidth = thickness,
                                IsStroke = true
                            };
                            var textWidth = skPaint.MeasureText(lines[i]);
                            canvas.DrawLine(x - textWidth / 2, offset, x + textWidth / 2, offset, strikeoutPaint);
                        }
                    }
                    font.Dispose();
                }

            }
            // A full redraw replaces ImageShow, so the old bitmap is disposed first. In the
            // default mode the old ImageShow is left as it is, because it may be
            // CurrentImageTemplate.
            if (update ?? false)
                ImageShow?.Dispose();
            // The drawn copy becomes the displayed image and the base for the next DrawAll(false).
            ImageShow = temp;
            ImageField.Source = ImageService.ConvertBitmap(ImageShow);
        }
    }
}
