using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using SkiaSharp;

namespace GarvaNex.RecognitionTest.Services;

public static class ImageService
{
    /// <summary>
    /// Opens the file picker and decodes the first chosen image; null when nothing is chosen.
    /// </summary>
    public static async Task<SKImage?> OpenImageFileDialog(FilePickerOpenOptions options)
    {
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime cdsLifetime)
            return null;

        var files = await cdsLifetime.Windows[^1].StorageProvider.OpenFilePickerAsync(options);
        if (files.Count < 1)
            return null;

        return SKImage.FromEncodedData(Uri.UnescapeDataString(files[0].Path.AbsolutePath));
    }
}
