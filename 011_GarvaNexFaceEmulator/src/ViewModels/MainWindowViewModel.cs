/*
 * Empty view model class; the window below does not reference it.
 */
namespace GarvaNex.FaceEmulator.ViewModels
{
    public class MainWindowViewModel
    {
    }
}
