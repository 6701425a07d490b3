using GarvaNex.Common.Services;
using SkiaSharp;

namespace GarvaNex.TalleRioCommon
{
    /// <summary>
    /// Pictures for the Vkv terminal at terminalIp (host[:port]): POST /display with the timeout,
    /// compress version and screen size in the query, and the hex of the encoded picture as the body.
    /// </summary>
    public static class Functions
    {
        private const string DisplayUrl = "http://{0}/display?timeout={1}&version={2}&width={3}&height={4}";
        internal const string StatusUrl = "http://{0}/status";

        /// <summary>
        /// Fits the picture to the w x h screen, encodes it (1 = RGB565, 2 = DXT1) and shows it for
        /// timeout ms.
        /// </summary>
        public static async Task ShowOnDisplay(SKBitmap picture, string terminalIp, int timeout, int compressVersion, int w, int h)
        {
            using var resized = picture.Width == w && picture.Height == h ? null : Common.Functions.ResizeImage(picture, w, h);
            var data = await ConverterHexImage.EncodeImage(resized ?? picture, compressVersion);

            await Common.Functions.MakeRequest(HttpMethod.Post,
                string.Format(DisplayUrl, terminalIp, timeout, compressVersion, w, h),
                null, "text/plain", Convert.ToHexString(data));
        }

        /// <summary>
        /// Clears the screen by showing a black picture of its size.
        /// </summary>
        public static async Task ClearDisplay(string terminalIp, int compressVersion, int w, int h)
        {
            using var blank = new SKBitmap(w, h);
            blank.Erase(SKColors.Black);
            await ShowOnDisplay(blank, terminalIp, 0, compressVersion, w, h);
        }
    }
}
