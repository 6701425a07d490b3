/*
 * Shows a template screen or a caller-supplied photo on an access point's terminal display, or
 * clears it. Display maps each DisplayImageType to a template bitmap name and a label.
 * ShowOnDisplay sends them under the caller's syncLock, so threads sharing that lock never draw at
 * the same time. Nothing is drawn when the access point has no TerminalIP, and display errors are
 * logged, not thrown.
 */
using System;
using GarvaNex.Common.Constants;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Models;
using GarvaNex.Common.Services;
using SkiaSharp;

namespace GarvaNex.Watcher.Services;

/// <summary>
/// Класс предоставляет методы для работы с дисплеем
/// </summary>
public static class DisplayService
{
    /// <summary>
    /// One logger is shared by every call, and its messages carry the access point name.
    /// </summary>
    private static readonly Logger _logger = new Logger("AccessPoint");

    /// <summary>
    /// Выводит заданное изображение на источник приветствия
    /// </summary>
    public static void Display(
        DisplayImageType type,
        IDisplay display,
        AccessPoint accessPoint,
        string folder,
        object syncLock,
        int timeout,
        SKBitmap bitmap = null)
    {
        // Types without a case here are silently ignored. Only Welcome and PersonInfo use the
        // bitmap argument, falling back to the welcome template when it is null. The label
        // "persinfo" is what later marks a person info screen.
        switch (type)
        {
            case DisplayImageType.IdentificationFaceNotRecognized:
                ShowOnDisplay(display, DisplayTemplateService.GetBitmap("identification_failed", folder), accessPoint, timeout, "Face not recognized", syncLock);
                break;
            case DisplayImageType.CardNotFound:
                ShowOnDisplay(display, DisplayTemplateService.GetBitmap("card_not_found", folder), accessPoint, timeout, "Card not found", syncLock);
                break;
            case DisplayImageType.VerificationFailed:
                ShowOnDisplay(display, DisplayTemplateService.GetBitmap("verificatioin_failed", folder), accessPoint, timeout, "Verification failed", syncLock);
                break;
            case DisplayImageType.LookAtTheCamera:
                ShowOnDisplay(display, DisplayTemplateService.GetBitmap("look_at_the_camera", folder), accessPoint, timeout, "Look at the camera", syncLock);
                break;
            case DisplayImageType.AccessDenied:
                ShowOnDisplay(display, DisplayTemplateService.GetBitmap("access_denied", folder), accessPoint, timeout, "Access denied", syncLock);
                break;
            case DisplayImageType.PresentCard:
                ShowOnDisplay(display, DisplayTemplateService.GetBitmap("present_card", folder), accessPoint, timeout, "Present card", syncLock);
                break;
            case DisplayImageType.WaitVerification:
                ShowOnDisplay(display, DisplayTemplateService.GetBitmap("wait_verification", folder), accessPoint, timeout, "Wait verification", syncLock);
                break;
            case DisplayImageType.Welcome:
                ShowOnDisplay(display, bitmap ?? DisplayTemplateService.GetBitmap("welcome", folder), accessPoint, timeout, "Welcome", syncLock);
                break;
            case DisplayImageType.PersonInfo:
                ShowOnDisplay(display, bitmap ?? DisplayTemplateService.GetBitmap("welcome", folder), accessPoint, timeout, "persinfo", syncLock);
                break;
        }
    }

    /// <summary>
    /// Очистка дисплея
    /// </summary>
    public static void Clear(IDisplay display, AccessPoint accessPoint, object syncLock)
    {
        // The finish message is logged even when there is no terminal and nothing gets cleared.
        _logger.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, "Finish recognition session");

        // Отображение на экране (если устройство существует и включено)
        if (!string.IsNullOrEmpty(accessPoint.TerminalIP))
        {
            // 2 и более потоков могут одновременно захотеть вывести на экран изображение, ждем свою очередь ;)
            lock (syncLock)
            {
                // A failure is caught inside the lock, so the lock is released and the caller
                // continues. A null display is skipped by the null-conditional call.
                try
                {
                    // Сигнализируем, что сеанс завершен и нужно очистить экран
                    display?.ClearScreen(accessPoint);
                }
                catch (Exception e)
                {
                    _logger.LogAccessPoint(NLog.LogLevel.Error, accessPoint.Name,$"Failed to clear display: {e.Message}");
                }
            }
        }
    }

    /// <summary>
    /// The message text passed to the display is also the log label.
    /// </summary>
    private static void ShowOnDisplay(IDisplay display, SKBitmap photo, AccessPoint accessPoint, int timeout, object messageText, object syncLock)
    {
        // Unlike Clear, the lock is taken before the TerminalIP check, so callers wait for the
        // lock even when nothing will be shown.
        lock (syncLock)
        {
            if (!string.IsNullOrEmpty(accessPoint.TerminalIP))
            {
                _logger.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"Display '{messageText}' message");
                var displayStartTime = DateTime.Now;
                try
                {
                    // The person info flag is derived from the label text, so passing "persinfo"
                    // is the only way to request that layout. The same text is also sent as the
                    // message.
                    var isPersInfo = messageText is string && messageText.ToString() == "persinfo";
                    display?.ShowMessage(accessPoint, messageText.ToString() ?? string.Empty, null, photo, isPersInfo, timeout);
                }
                catch (Exception e)
                {
                    _logger.LogAccessPoint(NLog.LogLevel.Error, accessPoint.Name, $"Failed to display message: {e.Message}");
                }
                // Elapsed time is logged whether or not the display call succeeded, rounded to
                // whole milliseconds; for example, 1234.6 ms is logged as 1235 ms.
                _logger.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"Display '{messageText}' message: finished ({Math.Round((DateTime.Now - displayStartTime).TotalMilliseconds)} ms)");
            }
        }
    }
}
