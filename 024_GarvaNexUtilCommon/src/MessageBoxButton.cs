/*
 * One message box button: caption, default and cancel flags, and an optional Unit-to-Unit reactive
 * command.
 */
using ReactiveUI;
using System.Reactive;

namespace GarvaNex.UtilCommon
{
    public class MessageBoxButton
    {
        public string Name { get; set; } = "OK";
        public bool IsDefault { get; set; }
        public bool IsCancel { get; set; }
        public ReactiveCommand<Unit, Unit>? ButtonClickCommand { get; set; }
    }
}
