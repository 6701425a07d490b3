namespace GarvaNex.Common.Interfaces;

/// <summary>
/// The delegate for the Lift allocation event handler.
/// </summary>
/// <param name="sender">The sender.</param>
/// <param name="e">The event arguments.</param>
public delegate void LiftAllocationEvent(object sender, LiftAllocationEventEventData e);

/// <summary>
/// The delegate for the event handler.
/// </summary>
/// <param name="sender">The sender.</param>
/// <param name="e">The event arguments.</param>
/// <returns>The recognition event data.</returns>
public delegate Task<RecognitionEventData> RecognitionEventHandler(
    object sender,
    RecognitionEventData e);

/// <summary>
/// Interface for recognition events. Must be implemented in devices for response to
/// recognition events.
/// </summary>
public interface IRecognitionEvents
{
    /// <summary>
    /// Recognition event handler.
    /// </summary>
    event RecognitionEventHandler OnRecognitionEvent;

    /// <summary>
    /// Connection status event handler.
    /// </summary>
    event ConnectionStateEventHandler OnConnectionStateEvent;

    /// <summary>
    /// Start checking recognition events.
    /// </summary>
    Task Start();

    /// <summary>
    /// Stop checking recognition events.
    /// </summary>
    Task Stop();
}
