/*
 * Edits a container's parameter string, a ';'-separated record of text, font family, size, weight,
 * two further fields and an R|G|B color, working on a clone and writing back to the original only
 * when OK succeeds. The constructor pads short records to seven fields with the default font and
 * black, then fills the text, style and color controls. The style and color buttons open picker
 * dialogs that update the clone's fields or the Color field. OK stores either a "%ph" marker, a
 * "%lg" marker followed by a base64 file, or a record rebuilt from the text, the current style
 * fields and the color. Enter acts as OK and Escape closes.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using System;
using System.IO;
using Avalonia.Input;
using GarvaNex.EvriTro.Models;
using GarvaNex.EvriTro.Services;
using GarvaNex.EvriTro.ViewModels;
using GarvaNex.EvriTro.Views;

namespace GarvaNex.EvriTro;

public partial class ParametersWindowView : Window
{
    /// <summary>
    /// The caller's object, changed only when OK succeeds; LocalContainer is a clone that the
    /// pickers edit, so closing without OK leaves the original untouched.
    /// </summary>
    private readonly Container? GlobalContainer;
    private readonly Container? LocalContainer;

    /// <summary>
    /// Starts black and reaches Parameters only through the plain-text branch of OK.
    /// </summary>
    private Color Color = Colors.Black;
    
    public ParametersWindowView()
    {
        InitializeComponent();
        // Tunnel routing lets the window see Enter and Escape before the focused text box handles
        // them.
        AddHandler(KeyDownEvent, ParametersWindowView_KeyDown, Avalonia.Interactivity.RoutingStrategies.Tunnel);
    }

    private void ParametersWindowView_KeyDown(object? sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Enter:
                e.Handled = true;
                // The OK handler never reads its arguments, so null is passed for both.
                OkButton_Click(null, null!);
                break;
            case Key.Escape:
                e.Handled = true;
                Close();
                break;
        }
    }

    public ParametersWindowView(Container container) : this()
    {
        GlobalContainer = container;
        LocalContainer= (Container)container.Clone();

        if (LocalContainer.Parameters != null)
        {
            var parameters = LocalContainer.Parameters.Split(';');
            // Split always returns at least one element, so this catches records of 1 to 6 fields;
            // "Hello" becomes seven fields with the default family, size and weight, 0, 0 and
            // 0|0|0, and only the first field survives.
            if (parameters.Length > 0 && parameters.Length < 7)
            {
                using var font = new SkiaSharp.SKFont(SkiaSharp.SKTypeface.Default);
                Color color = Colors.Black;
                parameters = $"{parameters[0]};{font.Typeface.FamilyName};{font.Size};{font.Typeface.FontWeight};{0};{0};{color.R}|{color.G}|{color.B}".Split(';');
                LocalContainer.Parameters = string.Join(';', parameters);
            } 
            if (parameters.Length > 0)
            {
                TextBoxContainerText.Text = parameters[0];
                // Only a seven-field record with a three-part color is parsed; Convert.ToByte
                // throws on a non-numeric part or one above 255, and longer records keep black.
                if (parameters.Length == 7 && parameters[6].Split('|') is { Length: 3 } color)
                {
                    Color = new Color(
                        255,
                        Convert.ToByte(color[0]),
                        Convert.ToByte(color[1]),
                        Convert.ToByte(color[2]));
                }
            }
            TextBoxStyle.Text = $"{parameters[1]}; {parameters[2]}pt; {parameters[3]}; {parameters[4]}; {parameters[5]}";

            TextBoxColor.Text = Color.ToString();
            ImageColor.Background = new SolidColorBrush(Color, 1);
        }
    }

    private async void OkButton_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            // Blank text makes OK do nothing, with no message.
            if (string.IsNullOrWhiteSpace(TextBoxContainerText.Text) || LocalContainer == null || GlobalContainer == null)
                return;

            // "%ph" anywhere in the text takes precedence over "%lg" and discards the rest of the
            // text.
            if (TextBoxContainerText.Text.Contains("%ph"))
            {
                LocalContainer.Parameters = "%ph";
            }
            else if (TextBoxContainerText.Text.Contains("%lg"))
            {
                //%lg;<путь к файлу>

                var parameters = TextBoxContainerText.Text.Split(';');
                // Exactly one ';' is required; for %lg; "a.png" the quotes are removed and the
                // path is trimmed to a.png.
                if (parameters.Length == 2)
                {
                    var path = parameters[1].Replace("\"", string.Empty).Trim();

                    if (string.IsNullOrEmpty(path))
                    {
                        await Dialogs.ShowMessageBoxWindow("Error", "ERROR: File path cannot be empty");
                        return;
                    }
    
                    if (!File.Exists(path))
                    { 
                        await Dialogs.ShowMessageBoxWindow("Error", $"ERROR: File not found at path: {path}");
                        return;
                    }
    
                    // The file's content, not its path, is stored after the marker.
                    var file = Convert.ToBase64String(File.ReadAllBytes(path));
                    LocalContainer.Parameters = $"%lg;{file}";
                }
                else
                {
                    await Dialogs.ShowMessageBoxWindow("Error", "ERROR: Invalid format");
                    return;
                }
            }
            else
            {
                // A ';' in the text would shift the fields after it, so such a text is refused.
                if (TextBoxContainerText.Text.Contains(';'))
                {
                    await Dialogs.ShowMessageBoxWindow("Error", "ERROR: Text cannot contain ';'");
                    return;
                }
                // The constructor has filled in at least seven fields.
                var parameters = LocalContainer.Parameters.Split(';');

                // The font fields come from LocalContainer, possibly changed by the style picker,
                // while the color comes from the Color field.
                LocalContainer.Parameters = $"{TextBoxContainerText.Text};{parameters[1]};{parameters[2]};{parameters[3]};{parameters[4]};{parameters[5]};{Color.R}|{Color.G}|{Color.B}";
            }

            // The original container changes only here; every early return leaves it as it was.
            GlobalContainer.Parameters = LocalContainer.Parameters;
            
            Close();
        }
        catch (Exception ex)
        {
            // Failures such as a file read error are logged and shown, and the window stays open.
            Avalonia.Logging.Logger.Sink?.Log(Avalonia.Logging.LogEventLevel.Error, "EvriTro", ex, ex.Message);
            await Dialogs.ShowMessageBoxWindow("Error", $"ERROR: {ex.Message}", null, false, 0, null, null, ex);
        }
    }

    private async void SelectStyleButton_Click(object? sender, RoutedEventArgs e)
    {
        if (LocalContainer == null)
            return;

        // The picker receives all fields and returns a whole replacement array; null means it was
        // cancelled and nothing changes.
        var result = await Dialogs.ShowDialogWindow<string[]>(new SelectFontWindowView(LocalContainer.Parameters.Split(';')));

        if (result != null)
        {
            LocalContainer.Parameters = string.Join(';', result);
            TextBoxStyle.Text = $"{result[1]}; {result[2]}pt; {result[3]}; {result[4]}; {result[5]}";
        }
    }

    private async void SelectColorButton_Click(object? sender, RoutedEventArgs e)
    {
        var result = await Dialogs.ShowDialogWindow<Color?>(new SelectColorWindowView{DataContext = new SelectColorWindowViewModel(Color.ToHsv())});
        // A cancelled picker returns null, which keeps the previous color, and the preview is
        // refreshed either way.
        Color = result ?? Color;

        TextBoxColor.Text = Color.ToString();
        ImageColor.Background = new SolidColorBrush(Color, 1);
    }
}
