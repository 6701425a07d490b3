/*
 * Converts bitmaps to and from raw pixel byte data in one of two formats: 16-bit RGB565 for
 * version 1 and any unknown version, or BC1 (DXT1) block compression for version 2. EncodeImage
 * returns the raw bytes and stores no width or height. DecodeImage reads those bytes back from a
 * file and writes a PNG, JPEG or BMP image. The caller must therefore keep the original width,
 * height and version number and pass the same values to DecodeImage.
 */
using SkiaSharp;

using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

using BCnEncoder.Encoder;
using BCnEncoder.Shared;
using BCnEncoder.Shared.ImageFiles;

using BCnEncoder.Decoder;


namespace GarvaNex.Common.Services
{
    public class ConverterHexImage
    {
        /// <summary>
        /// Picks the encoder by version number: 2 gives BC1 blocks, while 1 and every other value
        /// give RGB565 at two bytes per pixel.
        /// </summary>
        public static async Task<byte[]> EncodeImage(SKBitmap bitmap, int vkvCompressMethodVersion)
        {
            return vkvCompressMethodVersion switch
            {
                1 => await EncodeToRgb565(bitmap),
                2 => await EncodeToDxt1(bitmap),
                _ => await EncodeToRgb565(bitmap),
            };
        }

        /// <summary>
        /// Reads the raw bytes at hexPath and writes a decoded image to imagePath. The version must
        /// match the one used for encoding, because the byte layouts of the two formats differ.
        /// </summary>
        public static async Task DecodeImage(int width, int height, string hexPath, string imagePath, SKEncodedImageFormat format, int vkvCompressMethodVersion)
        {

            switch (vkvCompressMethodVersion)
            {
                case 1:
                    {
                        DecodeFromRgb565(width, height, hexPath, imagePath, format);
                        break;
                    }
                case 2:
                    {
                        await DecodeFromDx1(width, height, hexPath, imagePath, format);
                        break;
                    }
                default:
                    DecodeFromRgb565(width, height, hexPath, imagePath, format);
                    break;
            }
        }


        /// <summary>
        /// Copies the SkiaSharp pixels one by one into an ImageSharp RGBA image, then compresses
        /// the result to BC1 inside a KTX container.
        /// </summary>
        private static async Task<byte[]> EncodeToDxt1(SKBitmap bitmap)
        {
            using var image = new Image<Rgba32>(bitmap.Width, bitmap.Height);

            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    var p = bitmap.GetPixel(x, y);
                    image[x, y] = new Rgba32(p.Red, p.Green, p.Blue, p.Alpha);
                }
            }

            // Mipmaps are turned off, so the container holds a single level at full size.
            var encoder = new BcEncoder(CompressionFormat.Bc1)
            {
                OutputOptions =
                {
                    Quality = CompressionQuality.Balanced,
                    Format =  CompressionFormat.Bc1,
                    FileFormat = OutputFileFormat.Ktx,
                    GenerateMipMaps = false
                }
            };

            // Four bytes per pixel (R, G, B, A), matching PixelFormat.Rgba32 in the encode call.
            var pixels = new byte[image.Width * image.Height * 4];
            image.CopyPixelDataTo(pixels);
            var ktxFile = await encoder.EncodeToKtxAsync(pixels, image.Width, image.Height, PixelFormat.Rgba32);

            // Returns only the compressed block data of the first level and face, without the KTX
            // header. BC1 stores each 4x4 pixel block in 8 bytes, so a 64x64 image yields 16*16*8
            // = 2048 bytes.
            return ktxFile.MipMaps[0].Faces[0].Data;
        }

        /// <summary>
        /// Rebuilds a one-level KTX container in memory around the header-less BC1 bytes, so the
        /// BC1 decoder can read them.
        /// </summary>
        private static async Task DecodeFromDx1(int width, int height, string hexPath, string imagePath, SKEncodedImageFormat format)
        {
            byte[] hex = null;

            // The path is percent-decoded first, so "%20" in hexPath becomes a space.
            using (FileStream fsSource = new FileStream(Uri.UnescapeDataString(hexPath),
                                                    FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true))
            {
                // Read the source file into a byte array.
                hex = new byte[fsSource.Length];
                fsSource.Read(hex, 0, hex.Length);

            }

            // The header declares the DXT1 compressed format at the given size. It must agree with
            // the width and height used when encoding.
            var ktxFile = new KtxFile()
            {
                header = KtxHeader.InitializeCompressed(width, height, GlInternalFormat.GlCompressedRgbaS3TcDxt1Ext, default(GlFormat))
            };
            // One mip level with one face, whose declared size is the full length of the file's
            // bytes.
            var mipMap = new KtxMipmap((uint)hex.Length, (uint)width, (uint)height, 1);


            mipMap.Faces[0] = new KtxMipFace(hex, (uint)width, (uint)height);
            ktxFile.MipMaps.Add(mipMap);

            var decoder = new BcDecoder();

            using Image<SixLabors.ImageSharp.PixelFormats.Rgba32> image = Image.LoadPixelData<Rgba32>(
                System.Runtime.InteropServices.MemoryMarshal.AsBytes(decoder.Decode(ktxFile).AsSpan()), width, height);

            // Создание файла
            using var outFs = File.Create(imagePath);

            // Only PNG, JPEG and BMP are written; any other format throws after the output file
            // has already been created.
            switch (format)
            {
                case SKEncodedImageFormat.Png:
                    await ImageExtensions.SaveAsPngAsync(image, outFs);
                    break;
                case SKEncodedImageFormat.Jpeg:
                    await ImageExtensions.SaveAsJpegAsync(image, outFs);
                    break;
                case SKEncodedImageFormat.Bmp:
                    await ImageExtensions.SaveAsBmpAsync(image, outFs);
                    break;
                default:
                    throw new Exception("This format is not supported");
            }
        }

        /// <summary>
        /// Draws the source rotated by 180 degrees, then packs every pixel into a little-endian
        /// 16-bit RGB565 word.
        /// </summary>
        private static async Task<byte[]> EncodeToRgb565(SKBitmap bitmap)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;

            // Перевернуть
            using var copy = new SKBitmap(width, height, false);
            using (var canvas = new SKCanvas(copy))
            {
                // Scaling by -1 on both axes and then translating by (-width, -height) maps each
                // point p to (width, height) - p. The source pixel at (0,0) therefore lands at
                // (width-1, height-1).
                canvas.Scale(-1, -1);
                canvas.Translate(-width, -height);
                canvas.DrawBitmap(bitmap, 0, 0);
                canvas.Flush();

                // Преобразовать в Rgb565 и получить массив байтов
                byte[] imageData = new byte[width * height * 2];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        var color = copy.GetPixel(x, y);

                        // Keeps the top 5, 6 and 5 bits of red, green and blue. For example, (255,
                        // 128, 64) gives 31, 32 and 8, which pack into 0xFC08.
                        byte red = (byte)((color.Red >> 3) & 0x1F);
                        byte green = (byte)((color.Green >> 2) & 0x3F);
                        byte blue = (byte)((color.Blue >> 3) & 0x1F);

                        ushort colorWord = (ushort)(red << 11 | green << 5 | blue);

                        // Row-major, two bytes per pixel, low byte first: 0xFC08 is stored as 0x08
                        // followed by 0xFC.
                        int pixelIndex = (y * width + x) * 2;
                        imageData[pixelIndex] = (byte)(colorWord & 0xFF);
                        imageData[pixelIndex + 1] = (byte)((colorWord >> 8) & 0xFF);
                    }
                }

                // All the work above runs synchronously; the task is already complete when it is
                // returned.
                return await Task.FromResult(imageData);
            }
        }

        /// <summary>
        /// Expects at least width*height*2 bytes in the file, laid out as EncodeToRgb565 produces
        /// them.
        /// </summary>
        private static void DecodeFromRgb565(int width, int height, string hexPath, string imagePath, SKEncodedImageFormat format)
        {
            var imageData = File.ReadAllBytes(Uri.UnescapeDataString(hexPath));

            using var image = new SKBitmap(width, height, false);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int pixelIndex = (y * width + x) * 2;
                    // Rebuilds the word from the low byte followed by the high byte.
                    ushort colorWord = (ushort)(imageData[pixelIndex + 1] << 8 | imageData[pixelIndex]);

                    // Scales each channel back to 0-255 with integer division. The word 0xFC08
                    // gives r = 31*255/31 = 255, g = 32*255/63 = 129 and b = 8*255/31 = 65.
                    byte r = (byte)(((colorWord >> 11) & 0x1F) * 255 / 31);
                    byte g = (byte)(((colorWord >> 5) & 0x3F) * 255 / 63);
                    byte b = (byte)(((colorWord & 0x1F)) * 255 / 31);

                    // RGB565 has no alpha channel, so every pixel is made fully opaque.
                    image.SetPixel(x, y, new SKColor(r, g, b, 255));
                }
            }

            // Создание файла
            using var outFs = File.Create(imagePath);

            // Quality 100 matters for JPEG only; the other switch branches pass it as well.
            switch (format)
            {
                case SKEncodedImageFormat.Png:
                    image.Encode(SKEncodedImageFormat.Png, 100)
                     .SaveTo(outFs);
                    break;
                case SKEncodedImageFormat.Jpeg:
                    image.Encode(SKEncodedImageFormat.Jpeg, 100)
                        .SaveTo(outFs);
                    break;
                case SKEncodedImageFormat.Bmp:
                    image.Encode(SKEncodedImageFormat.Bmp, 100)
                        .SaveTo(outFs);
                    break;
                default:
                    throw new Exception("This format is not supported");
            }
        }
    }
}
