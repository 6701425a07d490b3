using Avalonia.Media.Imaging;
using SkiaSharp;
using System.IO;

namespace GarvaNex.UtilCommon.Services;

public static class ImageService
{
    /// <summary>
    /// Информация о фонах кадра. 
    /// Аватарка сохраняется в jpeg
    /// </summary>
    /// <param name="image">SkiaSharp экземпляр изображения</param>
    public static Bitmap? ConvertImage(SKImage image)
    {
        if (image is null)
            return null;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            // Reuses existing encoded data unchanged; only raw images are encoded, to JPEG at
            // quality 100.
            if(image.EncodedData is null)
            {
                using var data = image.Encode(SKEncodedImageFormat.Jpeg, 100);
                data.SaveTo(memoryStream);
            }
            else
            {
                image.EncodedData.SaveTo(memoryStream);
            }
            // Rewind after writing, or Bitmap would start reading at the end of the stream.
            memoryStream.Position = 0;
            return new Bitmap(memoryStream);
        }
    }
    /// <summary>
    /// Информация о фонах кадра. 
    /// Аватарка сохраняется в jpeg
    /// </summary>
    /// <param name="bitmap">SkiaSharp экземпляр изображения</param>
    public static Bitmap? ConvertBitmap(SKBitmap bitmap)
    {
        // A null bitmap yields null instead of an exception.
        if (bitmap is null)
            return null;
        using var image = SKImage.FromBitmap(bitmap);
        return ConvertImage(image);
    }
}
