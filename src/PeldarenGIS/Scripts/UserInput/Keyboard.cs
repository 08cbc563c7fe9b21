/*
 * Polls Unity's Input for held modifier keys, left or right. Either Command key also counts as
 * Ctrl.
 */
using UnityEngine;

namespace PeldarenGIS.Scripts.UserInput
{
    public static class Keyboard
    {
        public static bool IsCtrlPressed() =>
            Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) ||
            Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand);

        public static bool IsShiftPressed() => Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
    }
}
