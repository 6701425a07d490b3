/*
 * Builds a preview of a template and saves its containers. On load, it draws every container in
 * the shared Containers list onto a blank template bitmap sized to the image control, then shows
 * the result. The save handler reads the same list, wraps each container for serialization, and
 * writes the set as indented JSON to a file the user picks. Each container is drawn according to
 * markers in its Parameters string: plain text, a photo placeholder, a logo, or text with
 * placeholders filled in. Enter saves and Escape closes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using GarvaNex.Common;
using GarvaNex.UtilCommon.Services;
using GarvaNex.EvriTro.Models;
using Container = GarvaNex.EvriTro.Models.Container;
using GarvaNex.EvriTro.Services;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using GarvaNex.UtilCommon;
using Newtonsoft.Json;

namespace GarvaNex.EvriTro;

public partial class PreviewWindowView : Window
{
    /// <summary>
    /// Shared by the load drawing and the save handler. It is empty unless the list constructor
    /// replaces it; an empty list gives a blank preview and a save file with no containers.
    /// </summary>
    private readonly List<Container> Containers = [];

    public PreviewWindowView()
    {
        InitializeComponent();
        // Tunnel routing makes the window see key presses before the focused child control does.
        // That way Enter and Escape work no matter which control has focus.
        AddHandler(KeyDownEvent, PreviewWindowView_KeyDown, RoutingStrategies.Tunnel);
    }

    /// <summary>
    /// Chaining to this() runs InitializeComponent and the key hook first. The caller's list is
    /// then stored by reference, so later changes to that list show up on save.
    /// </summary>
    public PreviewWindowView(List<Container> containers) : this()
    {
        Containers = containers;
    }

    private void PreviewWindowView_KeyDown(object? sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Enter:
                // Marking the key handled keeps it from reaching the focused control. Saving
                // passes null sender and args, and SaveButton_Click never reads either.
                e.Handled = true;
                SaveButton_Click(null, null);
                break;

            case Key.Escape:
                e.Handled = true;
                Close();
                break;
        }
    }

    /// <summary>
    /// Draws on the resized bitmap in its own pixel space, so container coordinates are read as
    /// pixels of an image as large as ImageField. Both bitmaps and the canvas are disposed when the
    /// method returns.
    /// </summary>
    private void PreviewWindowView_Loaded(object? sender, RoutedEventArgs e)
    {
        using SKBitmap? bitmap = DrawingService.GetEmptyTemplate();

        // With no template bitmap, nothing is drawn and ImageField keeps whatever source it
        // already had.
        if (bitmap == null)
        {
            return;
        }

        using SKBitmap resizedBitmap = Functions.ResizeTemplate(bitmap, (int)ImageField.Width, (int)ImageField.Height);
        using SKCanvas canvas = new(resizedBitmap);

        // Insets the text rectangle 2 pixels on every side. Photos and logos ignore it and use the
        // full container.
        float OFFSET = 2;

        // TemplateX/TemplateY act as left/top and BackgroundX/BackgroundY as right/bottom. For
        // example, a container of (10,20)-(110,60) gives a rect of (12,22)-(108,58), which is 96
        // wide.
        SKRect GetContainerRect(Container container)
        {
            return new(
                container.TemplateX + OFFSET,
                container.TemplateY + OFFSET,
                container.BackgroundX - OFFSET,
                container.BackgroundY - OFFSET
            );
        }

        void DrawContainerText(SKCanvas skCanvas, Container container, SKRect rect)
        {
            string[] parameters = container.Parameters.Split(';');
            SKFont skFont = new(SKTypeface.Default);
            SKColor skColor = SKColors.Black;

            // Styling applies only when there are exactly seven ';'-separated fields: text, font
            // family, size, weight name, underline flag, strikeout flag, and an "r|g|b" colour.
            // Any other count draws field 0 in the default typeface in black.
            if (parameters.Length == 7)
            {
                float size = (float)(Convert.ToDouble(parameters[2]) * 0.4);
                // When parsing fails, the out value is null and the weight falls back to Normal.
                // Enum.TryParse also accepts numeric text such as "700".
                _ = Enum.TryParse(typeof(SKFontStyleWeight), parameters[3], out var tempStyleWeight);
                SKFontStyleWeight styleWeight = tempStyleWeight is SKFontStyleWeight ? (SKFontStyleWeight)tempStyleWeight : SKFontStyleWeight.Normal;
                skFont = new(SKTypeface.FromFamilyName(parameters[1], styleWeight, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright), size);

                // The colour is used only with exactly three parts; otherwise the text stays
                // black. Each part must be a number from 0 to 255, or Convert.ToByte throws.
                string[] colorRange = parameters[6].Split('|');
                if (colorRange.Length == 3)
                {
                    skColor = new(Convert.ToByte(colorRange[0]), Convert.ToByte(colorRange[1]), Convert.ToByte(colorRange[2]));
                }
            }

            using SKPaint skPaint = new()
            {
                Color = skColor,
                TextAlign = SKTextAlign.Center,
                Typeface = skFont.Typeface,
                TextSize = skFont.Size,
                IsAntialias = true
            };

            string mergedText = parameters[0];
            float maxWidth = rect.Width;
            // Wraps the text to the inset rectangle's width, truncated to an int, so a 96.0-wide
            // rect wraps at 96.
            var textLines = Functions.WrapText(skPaint, mergedText, (int)maxWidth);

            // Рассчитываем позицию по вертикали
            var skFontMetrics = skPaint.FontMetrics;
            float lineHeight = skFontMetrics.Descent - skFontMetrics.Ascent;
            float interLineSpacing = 0.1f;
            float totalTextHeight = textLines.Count * (lineHeight + interLineSpacing) - interLineSpacing;

            // Ascent is negative, so subtracting it moves the first baseline down by the ascent,
            // which vertically centres the block. Example: ascent -11, descent 3, and two lines
            // give a total of 2*(14+0.1)-0.1 = 28.1. With MidY 40, startY = 40-14.05+11 = 36.95,
            // and the baselines fall at 36.95 and 50.95.
            float startY = rect.MidY - totalTextHeight / 2 - skFontMetrics.Ascent;

            // ElementAtOrDefault returns null when a field is missing, so a short parameter list
            // simply turns the decoration off.
            bool useUnderline = parameters.ElementAtOrDefault(4) == "1";
            bool useStrikeout = parameters.ElementAtOrDefault(5) == "1";

            // Отображаем каждую строку текста
            for (int i = 0; i < textLines.Count; i++)
            {
                float xPos = rect.MidX;
                // The text is drawn centred on xPos, so each decoration below spans half the
                // measured width on either side of it.
                float yPos = startY + i * lineHeight;

                // текст
                skCanvas.DrawText(textLines[i], rect.MidX, startY + i * lineHeight, skPaint);

                // подчёркивание
                if (useUnderline)
                {
                    // Placed one descent below the baseline. Underline and strikeout thickness
                    // fall back to 1 when the font metrics give none.
                    float underlineYPos = yPos + skFontMetrics.Descent; // Смещение под текстом
                    float underlineThickness = skFontMetrics.UnderlineThickness ?? 1; // Толщина подчеркивания

                    using SKPaint underlinePaint = new()
                    {
                        Color = skColor,
                        StrokeWidth = underlineThickness,
                        IsStroke = true
                    };

                    float textWidth = skPaint.MeasureText(textLines[i]);
                    float underlineStartX = xPos - textWidth / 2; // Начальная X-позиция подчеркивания
                    float underlineEndX = xPos + textWidth / 2;  // Конечная X-позиция подчеркивания

                    skCanvas.DrawLine(underlineStartX, underlineYPos, underlineEndX, underlineYPos, underlinePaint);
                }

                // зачёркивание
                if (useStrikeout)
                {
                    // Placed half the x-height above the baseline, roughly through the middle of
                    // the lowercase letters.
                    float strikeoutYPos = yPos - skFontMetrics.XHeight / 2; // Смещение по центру букв
                    float strikeoutThickness = skFontMetrics.StrikeoutThickness ?? 1; // Толщина линии зачеркивания

                    using SKPaint strikeoutPaint = new()
                    {
                        Color = skColor,
                        StrokeWidth = strikeoutThickness,
                        IsStroke = true
                    };

                    float textWidth = skPaint.MeasureText(textLines[i]);
                    float strikeoutStartX = xPos - textWidth / 2; // Начальная X-позиция линии зачеркивания
                    float strikeoutEndX = xPos + textWidth / 2;  // Конечная X-позиция линии зачеркивания

                    skCanvas.DrawLine(strikeoutStartX, strikeoutYPos, strikeoutEndX, strikeoutYPos, strikeoutPaint);
                }
            }

            // skFont is created in this method, and it is replaced by the styled font when there
            // are seven fields, so it is disposed here by hand.
            skFont.Dispose();
        }

        void DrawContainerPhoto(SKCanvas skCanvas, Container container, SKRect rect)
        {
            // Uses the whole container rather than the inset rect.
            float containerWidth = container.BackgroundX - container.TemplateX;
            float containerHeight = container.BackgroundY - container.TemplateY;

            Uri imageUri = new(Constants.TemplateImage);
            // If the placeholder asset is missing, the photo slot is left empty without an error.
            if (!AssetLoader.Exists(imageUri)) return;

            using Stream stream = AssetLoader.Open(imageUri);
            using SKBitmap decoded = SKBitmap.Decode(stream);
            using SKBitmap image = Functions.ResizeTemplate(decoded, containerWidth, containerHeight);

            // Centres the resized image in the container. For example, a 100-wide container with
            // an 80-wide image starts at TemplateX+10.
            float startX = container.TemplateX + (containerWidth - image.Width) / 2;
            float startY = container.TemplateY + (containerHeight - image.Height) / 2;

            skCanvas.DrawBitmap(image, startX, startY);
        }

        void DrawContainerLogo(SKCanvas skCanvas, Container container, SKRect rect)
        {
            float containerWidth = container.BackgroundX - container.TemplateX;
            float containerHeight = container.BackgroundY - container.TemplateY;

            using SKBitmap? decoded = Functions.Base64ToBitmap(container.Parameters.Split(';')[1]);
            // When field 1 does not decode to an image, the logo is skipped.
            if (decoded == null) return;

            using SKBitmap image = Functions.ResizeTemplate(decoded, containerWidth, containerHeight);

            float startX = container.TemplateX + (containerWidth - image.Width) / 2;
            float startY = container.TemplateY + (containerHeight - image.Height) / 2;

            skCanvas.DrawBitmap(image, startX, startY);
        }

        void DrawCustomText(SKCanvas skCanvas, Container container, SKRect rect)
        {
            string[] parameters = container.Parameters.Split(';');
            // Same parsing rules as DrawContainerText. Field 0 here is a template with %
            // placeholders.
            SKFont skFont = new();
            SKColor skColor = SKColors.Black;

            if (parameters.Length == 7)
            {
                float size = (float)(Convert.ToDouble(parameters[2]) * 0.4);
                _ = Enum.TryParse(typeof(SKFontStyleWeight), parameters[3], out var tempStyleWeight);
                SKFontStyleWeight styleWeight = tempStyleWeight is SKFontStyleWeight ? (SKFontStyleWeight)tempStyleWeight : SKFontStyleWeight.Normal;
                skFont = new(SKTypeface.FromFamilyName(parameters[1], styleWeight, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright), size);

                string[] colorRange = parameters[6].Split('|');
                if (colorRange.Length == 3)
                {
                    skColor = new(Convert.ToByte(colorRange[0]), Convert.ToByte(colorRange[1]), Convert.ToByte(colorRange[2]));
                }
            }

            var text = parameters[0];
            // Fills the placeholders with fixed sample values, so wrapping and centring are
            // measured on filled-in text instead of on the placeholder tokens.
            text = text.Replace("%ln", "Иванов");
            text = text.Replace("%fn", "Иван");
            text = text.Replace("%mn", "Иванович");
            text = text.Replace("%lift", "A8");

            using SKPaint skPaint = new()
            {
                Color = skColor,
                TextAlign = SKTextAlign.Center,
                Typeface = skFont.Typeface,
                TextSize = skFont.Size,
                IsAntialias = true
            };

            float maxWidth = rect.Width;
            var textLines = Functions.WrapText(skPaint, text, (int)maxWidth);

            // Рассчитываем позицию по вертикали
            var skFontMetrics = skPaint.FontMetrics;
            float lineHeight = skFontMetrics.Descent - skFontMetrics.Ascent;
            float interLineSpacing = 0.1f;
            float totalTextHeight = textLines.Count * (lineHeight + interLineSpacing) - interLineSpacing;

            float startY = rect.MidY - totalTextHeight / 2 - skFontMetrics.Ascent;

            bool useUnderline = parameters.ElementAtOrDefault(4) == "1";
            bool useStrikeout = parameters.ElementAtOrDefault(5) == "1";

            // Отображаем каждую строку текста
            for (int i = 0; i < textLines.Count; i++)
            {
                float xPos = rect.MidX;
                float yPos = startY + i * lineHeight;

                // текст
                skCanvas.DrawText(textLines[i], xPos, yPos, skPaint);

                // подчёркивание
                if (useUnderline)
                {
                    float underlineYPos = yPos + skFontMetrics.Descent; // Смещение под текстом
                    float underlineThickness = skFontMetrics.UnderlineThickness ?? 1; // Толщина подчеркивания

                    using SKPaint underlinePaint = new()
                    {
                        Color = skColor,
                        StrokeWidth = underlineThickness,
                        IsStroke = true
                    };

                    float textWidth = skPaint.MeasureText(textLines[i]);
                    float underlineStartX = xPos - textWidth / 2; // Начальная X-позиция подчеркивания
                    float underlineEndX = xPos + textWidth / 2;  // Конечная X-позиция подчеркивания

                    skCanvas.DrawLine(underlineStartX, underlineYPos, underlineEndX, underlineYPos, underlinePaint);
                }

                // зачёркивание
                if (useStrikeout)
                {
                    float strikeoutYPos = yPos - skFontMetrics.XHeight / 2; // Смещение по центру букв
                    float strikeoutThickness = skFontMetrics.StrikeoutThickness ?? 1; // Толщина линии зачеркивания

                    using SKPaint strikeoutPaint = new()
                    {
                        Color = skColor,
                        StrokeWidth = strikeoutThickness,
                        IsStroke = true
                    };

                    float textWidth = skPaint.MeasureText(textLines[i]);
                    float strikeoutStartX = xPos - textWidth / 2; // Начальная X-позиция линии зачеркивания
                    float strikeoutEndX = xPos + textWidth / 2;  // Конечная X-позиция линии зачеркивания

                    skCanvas.DrawLine(strikeoutStartX, strikeoutYPos, strikeoutEndX, strikeoutYPos, strikeoutPaint);
                }
            }

            skFont.Dispose();
        }

        // Order matters. Parameters with no '%' are plain text. Otherwise "%ph" is checked before
        // "%lg", so text that contains both draws as a photo. Anything else with a '%' goes to
        // DrawCustomText.
        foreach (Container container in Containers)
        {
            SKRect rect = GetContainerRect(container);

            // text
            if (!container.Parameters.Contains('%'))
            {
                DrawContainerText(canvas, container, rect);

                continue;
            }

            if (container.Parameters.Contains("%ph"))
            {
                DrawContainerPhoto(canvas, container, rect);

                continue;
            }

            if (container.Parameters.Contains("%lg"))
            {
                DrawContainerLogo(canvas, container, rect);

                continue;
            }

            DrawCustomText(canvas, container, rect);
        }

        // The conversion runs before resizedBitmap is disposed at the end of this method.
        ImageField.Source = ImageService.ConvertBitmap(resizedBitmap);
    }

    private async void SaveButton_Click(object? sender, RoutedEventArgs? e)
    {
        // Each Container is wrapped in a SerializationContainer, and the wrapper list is what gets
        // written, not the Container objects themselves.
        SerializationContainerCollection containerCollection = new();

        foreach (var container in Containers)
        {
            SerializationContainer serializationContainer = new(container);
            containerCollection.Containers.Add(serializationContainer);
        }

        string templateData = JsonConvert.SerializeObject(containerCollection, Formatting.Indented);

        // The picker opens in the application's base directory and offers only *.txt. The dialog
        // itself asks before overwriting.
        FilePickerSaveOptions options = new()
        {
            Title = "Save File",
            SuggestedStartLocation = await StorageProvider.TryGetFolderFromPathAsync(new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory))),
            FileTypeChoices =
            [
                new("text")
                {
                    Patterns = ["*.txt"]
                }
            ],
            ShowOverwritePrompt = true,
            SuggestedFileName = "vkv_template.txt",
        };

        string? filepath = await Dialogs.DoSaveFileDialogAsync(options);

        // A null path means no file was chosen. Nothing is written and the window stays open.
        if (filepath == null)
        {
            return;
        }

        // Replaces any existing file; the dialog has already asked about overwriting. The window
        // closes only after the write; a failed write is reported and the window stays open.
        try
        {
            File.WriteAllText(filepath, templateData);
        }
        catch (Exception ex)
        {
            Avalonia.Logging.Logger.Sink?.Log(Avalonia.Logging.LogEventLevel.Error, "EvriTro", ex, ex.Message);
            await Dialogs.ShowMessageBoxWindow("Error", $"ERROR: {ex.Message}", null, false, 0, null, null, ex);
            return;
        }

        // Reached only after a successful write.
        Close();
    }
}
