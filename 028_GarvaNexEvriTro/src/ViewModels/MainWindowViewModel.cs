/*
 * Declares the main window's view model, which holds no state and has only an empty constructor.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using GarvaNex.UtilCommon;
using GarvaNex.UtilCommon.Interfaces;
using SkiaSharp;
using Container = GarvaNex.EvriTro.Models.Container;
using SerializationContainer = GarvaNex.EvriTro.Models.SerializationContainer;

namespace GarvaNex.EvriTro.ViewModels;

public class MainWindowViewModel
{
    public MainWindowViewModel()
    {

    }
}
