/*
 * Lists the display image kinds, numbered from zero in declaration order.
 */
namespace GarvaNex.Watcher.Services;

public enum DisplayImageType
{
    IdentificationFaceNotRecognized = 0,
    CardNotFound,
    VerificationFailed,
    LookAtTheCamera,
    AccessDenied,
    PresentCard,
    WaitVerification,
    Welcome,
    PersonInfo
}
