/*
 * Acts as a dialog that closes with the view model's chosen color as its result, or with null on
 * cancel or when no color is set. Enter and Escape act like the OK and Cancel buttons.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Input;
using GarvaNex.EvriTro.ViewModels;


namespace GarvaNex.EvriTro.Views
{
    public partial class SelectColorWindowView : Window
    {
        public SelectColorWindowView()
        {
            InitializeComponent();
            // Tunnel routing lets the window see Enter and Escape before the focused child control
            // can handle them. Passing false skips key presses that are already marked handled.
            this.AddHandler(InputElement.KeyDownEvent, SelectColorWindowView_KeyDown, RoutingStrategies.Tunnel, false);
        }

        private void SelectColorWindowView_KeyDown(object sender, Avalonia.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Avalonia.Input.Key.Enter:
                    e.Handled = true;
                    // Both click handlers ignore sender and e, so passing null is harmless.
                    OkButton_Click(null, null);
                    break;
                case Avalonia.Input.Key.Escape:
                    e.Handled = true;
                    CancelButton_Click(null, null);
                    break;
            }
        }

        void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // If the DataContext is some other type or no final color is set, the result is null,
            // the same as Cancel.
            if ((DataContext is SelectColorWindowViewModel model) && (model.FinalColor is not null))
                Close(model.FinalColor.Color);
            else
                Close(null);
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close(null);
        }
    }
}
