/*
 * Optional callbacks for a successful close, a cancel and an update.
 */
using System;

namespace GarvaNex.UtilCommon.Interfaces;

public interface ICloseWindow
{
    Action? CloseSuccess { get; set; }
    Action? CloseCancel { get; set; }
    Action? Update { get; set; }
}
