namespace GarvaNex.RecognitionTest.Services;

/// <summary>
/// The message box of 022 (ShowMessageBoxWindow), whose files this program builds as its own.
/// </summary>
public class Dialogs : GarvaNex.ReplicatorTest.Services.Dialogs
{
}
