/*
 * Central shared strings: avares asset URIs for images, user-facing message texts and the NLog
 * configuration file name. AssetsUri is built from the name returned by
 * Assembly.GetCallingAssembly when the type initializes.
 */
using Avalonia;
using System.Reflection;

namespace GarvaNex.UtilCommon;

public static class Constants
{
    private static readonly string AssetsUri =
        $"avares://{Assembly.GetCallingAssembly().GetName().Name}/Assets";

    /// <summary>
    /// Static initializers run in textual order, so AssetsUri must stay above these fields or they
    /// would be built from null.
    /// </summary>
    public static readonly string TestImage = $"{AssetsUri}/Test.jpg";
    public static readonly string TemplateImage = $"{AssetsUri}/TemplateImage.png";
    public static readonly string TemplateLogo = $"{AssetsUri}/TemplateLogo.png";
    public static readonly string EmptyBackground = $"{AssetsUri}/EmptyBackground.bmp";
    public const string UnhandledExceptionError = "An unexpected error has occurred. The application will be closed.";
    /// <summary>
    /// The {0} placeholder takes the error text through string.Format.
    /// </summary>
    public const string ErrorTemplate = "ERROR: {0}";
    public const string MessageBoxTitleError = "Error";
    public const string LogConfigurationFile = "NLog.config";
    public const string MessageBoxTitleWarning = "Warning";
    public const string RemoveAllPersonsMessage = "All persons will be deleted. Are you sure you want to do this?";
}
