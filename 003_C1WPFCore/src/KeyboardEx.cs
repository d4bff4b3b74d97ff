/*
 * Puts WPF keyboard input behind a small API of named key constants, key and character extraction
 * from a KeyEventArgs, and modifier checks. The modifier checks read the live Keyboard state
 * rather than the event, so they report the keys held at the moment of the call.
 */
using System.Linq;
using System.Windows.Input;

namespace C1.WPF.Core
{
    internal static class KeyboardEx
    {
        public const Key Left = Key.Left;
        public const Key Right = Key.Right;
        public const Key Up = Key.Up;
        public const Key Down = Key.Down;
        public const Key F2 = Key.F2;
        public const Key F5 = Key.F5;
        public const Key Enter = Key.Enter;
        public const Key Delete = Key.Delete;
        public const Key Escape = Key.Escape;
        public const Key Back = Key.Back;
        public const Key A = Key.A;
        public const Key C = Key.C;
        public const Key V = Key.V;
        public const Key X = Key.X;
        public const Key Home = Key.Home;
        public const Key End = Key.End;
        public const Key PageUp = Key.PageUp;
        public const Key PageDown = Key.PageDown;
        public const Key Tab = Key.Tab;
        /// <summary>
        /// Menu names the Apps (context-menu) key, not Alt.
        /// </summary>
        public const Key Menu = Key.Apps;

        public static Key GetKey(this KeyEventArgs keyEvent) => keyEvent.Key;

        /// <summary>
        /// Only keys A–Z and NumPad0–NumPad9 go through the converter, and the last character of
        /// its name is taken, the letter or the digit ("NumPad5" gives '5'); any other key gives
        /// '\0'. The result is lower-cased unless Shift is
        /// held, and Caps Lock is not considered.
        /// </summary>
        public static char GetChar(this KeyEventArgs keyEvent)
        {
            var ch = ((Key.A <= keyEvent.Key && keyEvent.Key <= Key.Z)
                      || (Key.NumPad0 <= keyEvent.Key && keyEvent.Key <= Key.NumPad9))
                ? new KeyConverter().ConvertToString(keyEvent.Key).LastOrDefault()
                : '\0';

            var isShift = keyEvent.IsShiftPressed();
            return isShift ? ch : char.ToLower(ch);
        }

        /// <summary>
        /// The event argument is never read, which is why the parameterless overloads below can
        /// pass null.
        /// </summary>
        public static bool IsCtrlPressed(this KeyEventArgs keyEvent) => Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        public static bool IsShiftPressed(this KeyEventArgs keyEvent) => Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        public static bool IsCtrlPressed() => IsCtrlPressed(null);
        public static bool IsShiftPressed() => IsShiftPressed(null);
        public static bool IsAltPressed(this KeyEventArgs keyEvent) => Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);

        /// <summary>
        /// Always false: there is no Command modifier to check here.
        /// </summary>
        public static bool IsCommandPressed(this KeyEventArgs keyEvent) => false;

        /// <summary>
        /// Converts the WPF Key to its Win32 virtual-key code through KeyInterop.
        /// </summary>
        public static int GetKeyCode(this KeyEventArgs keyEvent) => KeyInterop.VirtualKeyFromKey(keyEvent.Key);

        /// <summary>
        /// These are the same checks as the keyboard versions, offered for mouse or other routed
        /// events; the event argument is ignored.
        /// </summary>
        public static bool IsMouseShiftPressed(this System.Windows.RoutedEventArgs mouseEvent) => Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        public static bool IsMouseCtrlPressed(this System.Windows.RoutedEventArgs mouseEvent) => Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
    }
}
