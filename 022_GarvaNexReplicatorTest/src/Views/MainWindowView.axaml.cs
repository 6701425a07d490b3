using Avalonia.Controls;

namespace GarvaNex.ReplicatorTest.Views;

public partial class MainWindowView : Window
{
}
