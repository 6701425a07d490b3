/*
 * Builds a text box description from a SerializationContainer. Position and size are copied, and
 * the semicolon-separated Content is parsed into a format string plus optional font styling.
 * Without styling, the text is black in a default font.
 */
namespace GarvaNex.Watcher.Models;

using System;
using SkiaSharp;
using Services;

public class VkvContainer
{
    public int X { get; }
    public int Y { get; }
    public int Width { get; }
    public int Height { get; }

    public string Format { get; }
    public SKFont TextFont { get; }
    public SKColor TextColor { get; }
    public bool Underline { get; }
    public bool Strikethrough { get; }

    public VkvContainer(SerializationContainer cont)
    {
        X = cont.X;
        Y = cont.Y;
        Width = cont.Width;
        Height = cont.Height;
        TextColor = SKColors.Black;
        TextFont = new SKFont();

        var items = cont.Content.Split(';');
        Format = items[0];

        // Styling is read only when Content has exactly seven fields: format, family, size,
        // weight, underline, strikethrough and an R|G|B color. Any other count keeps the defaults.
        if (items.Length == 7)
        {
            Enum.TryParse(typeof(SKFontStyleWeight), items[3], out var fontWeight);
            var fs = new SKFontStyle((fontWeight as SKFontStyleWeight?) ?? SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);

            TextFont = new SKFont(SKTypeface.FromFamilyName(items[1], fs), (float)Convert.ToDouble(items[2]));
            Underline = items[4] == "1";
            Strikethrough = items[5] == "1";

            var color = items[6].Split('|');
            if (color.Length == 3)
            {
                TextColor = new SKColor(Convert.ToByte(color[0]), Convert.ToByte(color[1]), Convert.ToByte(color[2]));
            }
        }
    }
}
