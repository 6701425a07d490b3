/*
 * Builds a display template from layout containers and a background bitmap. The constructor draws
 * all static content once onto a copy of the background. Content without "%" becomes centred,
 * wrapped text; content with "%lg" becomes a base64 logo taken from after the ';', decoded,
 * resized and centred. Any other "%" content is kept as a dynamic container. PlaceOnTemplate
 * copies the static bitmap on each call and fills the dynamic containers with a portrait or person
 * fields. GetStaticContent resizes the static bitmap to the target size.
 */
using GarvaNex.Common;
using GarvaNex.Common.Interfaces;
using GarvaNex.Watcher.Models;
using SkiaSharp;
using System;
using System.Collections.Generic;

namespace GarvaNex.Watcher.Services
{
    public class TallerioTemplate
    {
        /// <summary>
        /// Holds the copy of the background with static content drawn in; PlaceOnTemplate copies it
        /// rather than drawing on it.
        /// </summary>
        public SKBitmap Static;
        public List<VkvContainer> Dynamic;
        /// <summary>
        /// True once at least one dynamic container exists; set only in the constructor.
        /// </summary>
        private readonly bool _hasDynamicContainers;
        private readonly int _targetWidth = 480;
        private readonly int _targetHeight = 854;

        public TallerioTemplate(List<SerializationContainer> scontainers, SKBitmap background, int targetWidth = 480, int targetHeight = 854)
        {
            _targetWidth = targetWidth;
            _targetHeight = targetHeight;
            // The copy keeps drawing from changing the caller's background.
            Static = background.Copy();
            Dynamic = new List<VkvContainer>();
            using SKCanvas canvas = new SKCanvas(Static);
            // Shrinks the text box by 2 px on each side; a container at X 10 with width 100 gets
            // an inner rect from 12 to 108, so MidX is 60.
            float borderFix = 2.0f;

            foreach (SerializationContainer scontainer in scontainers)
            {
                // Checks run in order: no "%" means static text, "%lg" anywhere means a logo, and
                // any other "%" such as "%fn" means dynamic.
                if (!scontainer.Content.Contains("%"))
                {
                    var container = new VkvContainer(scontainer);
                    var innerRect = new SKRect(container.X + borderFix, container.Y + borderFix, container.X + container.Width - borderFix, container.Y + container.Height - borderFix);
                    using var paint = new SKPaint()
                    { 
                        Color = container.TextColor, 
                        IsAntialias = true, 
                        TextAlign = SKTextAlign.Center, 
                        TextEncoding = SKTextEncoding.Utf8, 
                        TextSize = container.TextFont.Size, 
                        Typeface = container.TextFont.Typeface, 
                    };

                    // Lines are wrapped against the full container width, not the inner rect.
                    var text = Functions.WrapText(paint, container.Format, container.Width);

                    var fontMetrics = paint.FontMetrics;

                    // Ascent is negative, so with ascent -20 and descent 5 the line height is 25.
                    var lineHeight = fontMetrics.Descent - fontMetrics.Ascent;

                    // Centres the block of baselines on the inner rect's MidY. With three lines,
                    // line height 25 and MidY 100, the first baseline is 75, followed by 100 and
                    // 125.
                    var firstTextPositionY = innerRect.MidY - (text.Count - 1) * lineHeight / 2.0f;
                    for (var i = 0; i < text.Count; i++)
                    {
                        var textX = innerRect.MidX;
                        var offsetY = i * (lineHeight);
                        float textY = firstTextPositionY + offsetY;

                        canvas.DrawText(text[i], textX, textY, paint);
                        
                        if (container.Underline)
                        {
                            // The underline sits at the descent below the baseline.
                            var y = textY + fontMetrics.Descent;
                            // Falls back to 1 px when the font reports no thickness.
                            var underlineThickness = fontMetrics.UnderlineThickness ?? 1;

                            var linePaint = new SKPaint() { Color = container.TextColor, StrokeWidth = underlineThickness, IsStroke = true };

                            using (linePaint)
                            {
                                // Because the text is centre-aligned, the line spans half the
                                // measured width on each side of textX.
                                var dx = paint.MeasureText(text[i]);
                                canvas.DrawLine(textX - dx / 2.0f, y, textX + dx / 2.0f, y, linePaint);
                            }
                        }
                        if (container.Strikethrough)
                        {
                            // The strike line runs half the x-height above the baseline.
                            var y = textY - fontMetrics.XHeight / 2;
                            var strikeoutThickness = fontMetrics.StrikeoutThickness ?? 1;

                            var linePaint = new SKPaint { Color = container.TextColor, StrokeWidth = strikeoutThickness, IsStroke = true };

                            using (linePaint)
                            {
                                var dx = paint.MeasureText(text[i]);
                                canvas.DrawLine(textX - dx / 2.0f, y, textX + dx / 2.0f, y, linePaint);
                            }
                        }
                    }
                }
                else if (scontainer.Content.Contains("%lg"))
                {
                    // Expects a ';' with base64 after it; without one, indexing [1] throws, and
                    // invalid base64 makes FromBase64String throw a FormatException.
                    using var decoded = Base64ToBitmap(scontainer.Content.Split(';')[1]);
                    using var logo = Functions.ResizeTemplate(decoded, scontainer.Width, scontainer.Height);
                    // Integer centring: in a container at X 10 with width 100, a logo 80 wide is
                    // drawn at X 20.
                    var offsetX = scontainer.X + (scontainer.Width - logo.Width) / 2;
                    var offsetY = scontainer.Y + (scontainer.Height - logo.Height) / 2;
                    canvas.DrawBitmap(logo, offsetX, offsetY);
                }
                else
                {
                    var container = new VkvContainer(scontainer);
                    Dynamic.Add(container);
                    _hasDynamicContainers = true;
                }
            }
        }

        public bool HasDynamicContent()
        {
            return _hasDynamicContainers;
        }

        public SKBitmap GetStaticContent()
        {
            return Functions.ResizeImage(Static, _targetWidth, _targetHeight);
        }

        public SKBitmap PlaceOnTemplate(SKImage lunaPortrait, PersonInfo person)
        {
            // A fresh copy per call keeps Static unchanged for the next person; the caller owns
            // the returned bitmap.
            var template = Static.Copy();
            using (SKCanvas canvas = new SKCanvas(template))
            {
                float borderFix = 2.0f;

                foreach (var container in Dynamic)
                {
                    var innerRect = new SKRect(container.X + borderFix, container.Y + borderFix, container.X + container.Width - borderFix, container.Y + container.Height - borderFix);
                    // When the portrait is null but a person is given, a "%ph" container falls
                    // through to the text branch.
                    if (container.Format.Contains("%ph") && lunaPortrait != null)
                    {
                        using SKBitmap portrait = SKBitmap.FromImage(lunaPortrait);
                        using SKBitmap resizedPhoto = Functions.ResizeTemplate(portrait, container.Width, container.Height);
                        var offsetX = container.X + (container.Width - resizedPhoto.Width) / 2;
                        var offsetY = container.Y + (container.Height - resizedPhoto.Height) / 2;
                        canvas.DrawBitmap(resizedPhoto, offsetX, offsetY);
                    }
                    else if (person != null)
                    {
                        var text = container.Format;
                        // Replace with a null person field removes the placeholder rather than
                        // throwing.
                        text = text.Replace("%ln", person.LastName);
                        text = text.Replace("%fn", person.FirstName);
                        text = text.Replace("%mn", person.MiddleName);
                        text = text.Replace("%lift", person.AdditionalData);
                        
                        using var paint = new SKPaint()
                        {
                            IsAntialias = true,
                            Color = container.TextColor,
                            TextAlign = SKTextAlign.Center,
                            TextSize = container.TextFont.Size,
                            Typeface = container.TextFont.Typeface,
                        };

                        var wrappedText = Functions.WrapText(paint, text, container.Width);

                        var fontMetrics = paint.FontMetrics;

                        var lineHeight = fontMetrics.Descent - fontMetrics.Ascent;

                        var firstTextPositionY = innerRect.MidY - (wrappedText.Count - 1) * lineHeight / 2.0f;
                        for (var i = 0; i < wrappedText.Count; i++)
                        {
                            var textX = innerRect.MidX;
                            var offsetY = i * (lineHeight);
                            float textY = firstTextPositionY + offsetY;

                            canvas.DrawText(wrappedText[i], textX, textY, paint);

                            if (container.Underline)
                            {
                                var y = textY + fontMetrics.Descent;
                                var underlineThickness = fontMetrics.UnderlineThickness ?? 1;

                                var linePaint = new SKPaint { Color = container.TextColor, StrokeWidth = underlineThickness, IsStroke = true };

                                using (linePaint)
                                {
                                    var dx = paint.MeasureText(wrappedText[i]);
                                    canvas.DrawLine(textX - dx / 2.0f, y, textX + dx / 2.0f, y, linePaint);
                                }
                            }

                            if (container.Strikethrough)
                            {
                                var y = textY - fontMetrics.XHeight / 2;
                                var strikeoutThickness = fontMetrics.StrikeoutThickness ?? 1;

                                var linePaint = new SKPaint() { Color = container.TextColor, StrokeWidth = strikeoutThickness, IsStroke = true };

                                using (linePaint)
                                {
                                    var dx = paint.MeasureText(wrappedText[i]);
                                    canvas.DrawLine(textX - dx / 2.0f, y, textX + dx / 2.0f, y, linePaint);
                                }
                            }
                        }
                    }
                }
                // Returned from inside the using block; only the canvas is disposed, not the
                // bitmap.
                return template;
            }
        }

        private static SKBitmap Base64ToBitmap(string base64string)
        {
            byte[] bytes = System.Convert.FromBase64String(base64string);
            return SKBitmap.Decode(bytes);
        }
    }
}
