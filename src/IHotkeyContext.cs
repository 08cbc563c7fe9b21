/*
 * HotkeyRouter checks IsHotkeyEnabled each frame, then fires the matching GetHotkeys actions.
 */
using System;
using System.Collections.Generic;

public interface IHotkeyContext
{
    bool IsHotkeyEnabled { get; }
    Dictionary<Hotkey, Action> GetHotkeys();
}
