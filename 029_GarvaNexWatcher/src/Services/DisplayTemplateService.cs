using GarvaNex.Common.Models;
using SkiaSharp;
using System.IO;
using System.Reflection;

namespace GarvaNex.Watcher.Services;

/// <summary>
/// Класс предоставляет методы для работы с шаблонами вывода на дисплей
/// </summary>
public class DisplayTemplateService
{
    /// <summary>
    /// Возвращает заданное template-изображение для умного дисплея
    /// </summary>
    public static SKBitmap GetBitmap(string name, string folder = null)
    {
        // Paths are built from the assembly folder, not the working directory. When no folder is
        // given, the configured pictures folder is used.
        var templatePath = Path.Combine(
            new FileInfo(Assembly.GetExecutingAssembly().Location).Directory?.FullName ?? string.Empty,
            folder ?? Configuration.GetValue("VkvUserScreenPicturesFolderName"),
            $"{name}.bmp");

        if (File.Exists(templatePath))
        {
            return SKBitmap.Decode(templatePath);
        }

        // A missing template gives an empty bitmap instead of null, so callers never need a null
        // check.
        return new SKBitmap();
    }
}
