// Stand-in for the message box library's enums (MsBox.Avalonia.Enums): the values the callers use.
namespace MsBox.Avalonia.Enums
{
    public enum ButtonEnum
    {
        Ok
    }

    public enum Icon
    {
        None
    }
}
