/*
 * Collects static drawing helpers built on SkiaSharp and Avalonia. They load the blank background
 * bitmap from the application assets, convert a SkiaSharp font weight to Avalonia's, and list the
 * character sets a typeface covers.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using GarvaNex.UtilCommon;
using SkiaSharp;
using System;
using System.Collections.Generic;
using Point = Avalonia.Point;

namespace GarvaNex.EvriTro.Services
{
    public static class DrawingService
    {
        /// <summary>
        /// Возвращает SKBitmap пустого фонового шаблона.
        /// </summary>
        public static SKBitmap GetEmptyTemplate()
        {

            // Returns null when the asset named by Constants.EmptyBackground does not exist, so
            // callers must check the result before drawing.
            var assetUri = new Uri(Constants.EmptyBackground);
            if (!AssetLoader.Exists(assetUri, null))
                return null;

            // The stream is disposed when the method returns, after Decode has read it into the
            // bitmap.
            using var stream = AssetLoader.Open(assetUri, null);
            return SKBitmap.Decode(stream);
        }

        public static Avalonia.Media.FontWeight ConvertToFontWeight(SKFontStyleWeight fontWeight)
        {
            // Maps each named SkiaSharp weight to the Avalonia weight of the same name. Any other
            // value, such as a custom numeric weight, falls back to Normal.
            return fontWeight switch
            {
                SKFontStyleWeight.Thin => Avalonia.Media.FontWeight.Thin,
                SKFontStyleWeight.ExtraLight => Avalonia.Media.FontWeight.ExtraLight,
                SKFontStyleWeight.Light => Avalonia.Media.FontWeight.Light,
                SKFontStyleWeight.Normal => Avalonia.Media.FontWeight.Normal,
                SKFontStyleWeight.Medium => Avalonia.Media.FontWeight.Medium,
                SKFontStyleWeight.SemiBold => Avalonia.Media.FontWeight.SemiBold,
                SKFontStyleWeight.Bold => Avalonia.Media.FontWeight.Bold,
                SKFontStyleWeight.ExtraBold => Avalonia.Media.FontWeight.ExtraBold,
                SKFontStyleWeight.Black => Avalonia.Media.FontWeight.Black,
                SKFontStyleWeight.ExtraBlack => Avalonia.Media.FontWeight.ExtraBlack,
                _ => Avalonia.Media.FontWeight.Normal,
            };
        }

        /// <summary>
        /// Получить наборы символов, доступные шрифту.
        /// </summary>
        /// <param name="typeface"></param>
        /// <returns></returns>
        public static List<string> SupportsSymbolSet(SKTypeface typeface)
        {
            // "Latin" is always added. "Cyrillic" comes first only when the typeface has a glyph
            // for code point 1040, so the list holds either both entries or only "Latin".
            List<string> result = new();
            if (typeface.ContainsGlyph(1040))
            {
                result.Add("Cyrillic");
            }
            result.Add("Latin");
            return result;
        }
    }
}
