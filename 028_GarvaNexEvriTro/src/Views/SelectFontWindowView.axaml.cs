/*
 * Runs a modal font picker that loads a caller's parameter array into the family, weight, size,
 * decoration and symbol-set controls, and redraws a preview text whenever any of them changes.
 * Each redraw reads the controls through TryGetFontParameters and writes the valid values back
 * into the same array. Closing with OK returns that array as the dialog result; Cancel closes with
 * no result. Changing the family or weight first rebuilds the symbol-set list, because which sets
 * are offered depends on the resolved typeface.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Media;
using GarvaNex.EvriTro.Services;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarvaNex.EvriTro.Views
{
    public partial class SelectFontWindowView : Window
    {
        /// <summary>
        /// The array is the caller's own instance and is edited in place by UpdateParameters rather
        /// than copied.
        /// </summary>
        private readonly string[] _parameters = Array.Empty<string>();  // 0 - Display ID; 1 - Font family, 2 - Font size; 3 - Font weight, 4 - Underlined, 5 - Strikethrough

        public SelectFontWindowView()
        {
            InitializeComponent();

            // Tunnel routing lets the window see Enter and Escape before the focused child control
            // does. Marking the event handled then keeps that child from also acting on the key.
            AddHandler(InputElement.KeyDownEvent, SelectFontWindowView_KeyDown, RoutingStrategies.Tunnel, false);
        }

        public SelectFontWindowView(string[] parameters) : this()
        {
            _parameters = parameters;
        }

        private void SelectFontWindowView_KeyDown(object? sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    e.Handled = true;
                    // Both click handlers ignore their arguments, so passing nulls is enough here.
                    OkButton_Click(null, null);
                    break;
                case Key.Escape:
                    e.Handled = true;
                    CancelButton_Click(null, null);
                    break;
            }
        }

        /// <summary>
        /// Reads the current selections; returns false until a family, a weight name, a whole-number
        /// size and a symbol set are all chosen.
        /// </summary>
        private bool TryGetFontParameters(out string fontFamily, out SKFontStyleWeight fontWeight, out string fontSize)
        {
            fontFamily = string.Empty;
            fontWeight = SKFontStyleWeight.Normal;
            fontSize = string.Empty;

            if (_parameters == null)
            {
                return false;
            }

            if (FontsList.SelectedItem is not string family)
            {
                return false;
            }

            // The list items come from Enum.GetNames, so the selected name parses back to the enum
            // value. With no selection, the null string fails to parse.
            if (Enum.TryParse(typeof(SKFontStyleWeight), TypefaceList.SelectedItem?.ToString(), out var parsed) == false || parsed is not SKFontStyleWeight weight)
            {
                return false;
            }

            var size = SizeValue.Text;

            // The size must parse as a whole number. For example, "12.5" fails, and the preview
            // keeps its previous state.
            if (size == null || string.IsNullOrEmpty(size)  || !int.TryParse(size, out _) || SymbolSetList.SelectedValue == null)
            {
                return false;
            }
            
            fontFamily = family;
            fontWeight = weight;
            fontSize = size;

            return true;
        }

        private void SelectFontWindowView_Loaded(object? sender, RoutedEventArgs e)
        {
            if (_parameters == null)
            {
                return;
            }

            TypefaceList.ItemsSource = Enum.GetNames(typeof(SKFontStyleWeight)).Where(n => n != SKFontStyleWeight.Invisible.ToString()).ToList();

            Enum.TryParse(typeof(SKFontStyleWeight), _parameters[3], out object? weight);

            // An unparseable weight stops loading here, so the family, size and decoration
            // controls stay unfilled.
            if (weight is not SKFontStyleWeight selectedWeight)
            {
                return;
            }

            TypefaceList.SelectedItem = TypefaceList.ItemsSource.OfType<string>().FirstOrDefault(i => i == selectedWeight.ToString());

            FontsList.ItemsSource = SKFontManager.Default.GetFontFamilies();
            FontsList.SelectedItem = FontsList.ItemsSource.OfType<string>().FirstOrDefault(i => i == _parameters[1]);

            SizeList.ItemsSource = new List<int> { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 };
            // FirstOrDefault yields 0 when the stored size matches none of the presets.
            SizeList.SelectedItem = SizeList.ItemsSource.OfType<int>().FirstOrDefault(i => i.ToString() == _parameters[2]);

            // Setting the text raises TextChanged, whose redraw returns early while the symbol-set
            // list is still empty.
            SizeValue.Text = _parameters[2];

            UnderlinedText.IsChecked = _parameters[4] == "1";

            StrikethroughText.IsChecked = _parameters[5] == "1";

            using (var font = new SKFont(SKTypeface.FromFamilyName(_parameters[1], selectedWeight, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright), (float)Convert.ToDouble(_parameters[2])))
            {
                SymbolSetList.ItemsSource = DrawingService.SupportsSymbolSet(font.Typeface);
                // The first symbol set supported by the typeface is selected by default.
                SymbolSetList.SelectedIndex = 0;

                DrawExampleText();
            }
        }

        public void DrawExampleText()
        {
            if (TryGetFontParameters(out var family, out var weight, out var size) == false || SymbolSetList.SelectedValue == null)
            {
                return;
            }

            ExampleText.FontSize = int.Parse(size);
            ExampleText.FontFamily = family;
            ExampleText.FontWeight = DrawingService.ConvertToFontWeight(weight);

            // The collection is created if absent and cleared every time, so unticking a box
            // removes its decoration.
            ExampleText.TextDecorations ??= new TextDecorationCollection();
            ExampleText.TextDecorations.Clear();

            if (UnderlinedText.IsChecked == true)
            {
                ExampleText.TextDecorations?.Add(new TextDecoration() { Location = TextDecorationLocation.Underline });
            }

            if (StrikethroughText.IsChecked == true)
            {
                ExampleText.TextDecorations?.Add(new TextDecoration() { Location = TextDecorationLocation.Strikethrough });
            }

            // Writing back on every successful redraw keeps the array equal to the last valid
            // preview, which is what OK returns.
            UpdateParameters(family, weight, size);

            // Only "Cyrillic" and "Latin" change the sample text. Any other symbol set keeps
            // whatever text is already shown.
            ExampleText.Text = SymbolSetList.SelectedValue.ToString() switch
            {
                "Cyrillic" => "АаБбЮюЯя",
                "Latin" => "AaBbYyZz",
                _ => ExampleText.Text
            };

            ExampleText.InvalidateVisual();
        }

        private void UpdateParameters(string fontFamily, SKFontStyleWeight fontWeight, string fontSize)
        {
            if (_parameters == null)
            {
                return;
            }

            _parameters[1] = fontFamily;
            _parameters[2] = fontSize;
            // The weight is saved as its integer value; for example, SemiBold becomes "600".
            _parameters[3] = ((int)fontWeight).ToString();
            _parameters[4] = ((UnderlinedText.IsChecked is true) ? 1 : 0).ToString();
            _parameters[5] = ((StrikethroughText.IsChecked is true) ? 1 : 0).ToString();
        }

        private void OkButton_Click(object? sender, RoutedEventArgs e)
        {
            // The array is passed as the dialog result to whoever awaited ShowDialog.
            Close(_parameters);
        }

        private void CancelButton_Click(object? sender, RoutedEventArgs e)
        {
            Close();
        }

        private void FontListBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (TryGetFontParameters(out var family, out var weight, out var size) == false || _parameters == null || SymbolSetList.SelectedValue == null)
            {
                return;
            }

            // The typeface is resolved from the current family and weight so that the symbol sets
            // offered match that exact face.
            using (var font = new SKFont(SKTypeface.FromFamilyName(family, weight, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright), (float)Convert.ToDouble(size)))
            {
                SymbolSetList.ItemsSource = DrawingService.SupportsSymbolSet(font.Typeface);
                SymbolSetList.SelectedIndex = 0;

                // Resetting the item source can clear the selection, so the redraw is requested
                // explicitly after index 0 is chosen.
                ListBox_SelectionChanged(sender, e);
            }
        }

        private void ListBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            DrawExampleText();
        }

        private void CheckBox_IsCheckedChanged(object? sender, RoutedEventArgs e)
        {
            DrawExampleText();
        }

        private void ComboBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            DrawExampleText();
        }

        private void TextBox_TextChanged(object? sender, TextChangedEventArgs e)
        {
            // Keeps the preset list in step with a typed size. A size with no matching preset
            // yields 0.
            SizeList.SelectedItem = SizeList.ItemsSource?.OfType<int>().FirstOrDefault(s => s.ToString() == SizeValue.Text);
            DrawExampleText();
        }
    }
}
