using System;
using System.Windows.Input;
using System.Collections.Generic;
using SmartAssembly.Attributes;


namespace C1.WPF.Core
{
    /// <summary>
    /// Helper object to get keys from keyboard
    /// </summary>
    [DoNotObfuscateType]
    public static class KeyboardUtil
    {
        /// <summary>
        /// These fields can only be set from inside the assembly. Each getter ORs its field with
        /// the live keyboard state, so a set flag reports the modifier as down even when the key is
        /// not physically pressed.
        /// </summary>
        private static bool _shift;
        private static bool _ctrl;
        private static bool _alt;

        /// <summary>
        /// Implicits whether SHIFT was pressed.
        /// </summary>
        public static bool Shift
        {
            // True when the real Shift modifier is down or the internal flag is set. Clearing the
            // flag cannot hide a key that is physically held.
            get { return (Keyboard.Modifiers & ModifierKeys.Shift) > 0 || _shift; }
            internal set { _shift = value; }
        }

        /// <summary>
        /// Implicits whether CTRL button pressed.
        /// </summary>
        public static bool Ctrl
        {
            get { return (Keyboard.Modifiers & ModifierKeys.Control) > 0 || _ctrl; }
            internal set { _ctrl = value; }
        }

        /// <summary>
        /// Implicits whether ALT was pressed.
        /// </summary>
        public static bool Alt
        {
            get { return (Keyboard.Modifiers & ModifierKeys.Alt) > 0 || _alt; }
            internal set { _alt = value; }
        }

        /// <summary>
        /// Reads Ctrl, so it also picks up the internal Ctrl flag.
        /// </summary>
        internal static bool Command
        {
            get { return KeyboardUtil.Ctrl; }
        }

        /// <summary>
        /// Gets the current key for the given KeyEventArgs.
        /// <para>
        /// Based on the Key Info from the event argument, 
        /// it converts it to a character key taking under consideration  
        /// whether Shift key ws pressed 
        /// and what is the current language setup on the machine.
        /// </para>
        /// </summary>
        /// <param name="e">KeyEventArgs related to a KeyDown/KeyUp Event</param>
        /// <returns>Key as a character string</returns>
        internal static string GetKeyString(KeyEventArgs e)
        {
            return GetKeyString(new C1KeyEventArgs(e));
        }

        /// <summary>
        /// Gets the current key for the given KeyEventArgs.
        /// <para>
        /// Based on the Key Info from the event argument, 
        /// it converts it to a actual Key taking under consideration  
        /// whether Shift key ws pressed 
        /// and what is the current language setup on the machine.
        /// </para>
        /// </summary>
        /// <param name="e">KeyEventArgs related to a KeyDown/KeyUp Event</param>
        internal static string GetKeyString(C1KeyEventArgs e)
        {
            // ignore if ctrl key pressed
            if (KeyboardUtil.Ctrl)
                return null;

            // The key value gets an offset that depends on its range before it is packed. The
            // branches test the highest threshold first, so each key gets only the offset for its
            // own range. Space is set to a fixed 9.
            var key = (int)e.Key;
            if (e.Key >= Key.Subtract)
                key -= 7;
            else if (e.Key >= Key.NumPad0)
                key -= 6;
            else if (e.Key >= Key.D0)
                key -= 14;
            else if (e.Key == Key.Space)
                key = 9;

            // Packs the adjusted key into the upper part and the platform key code into the low 8
            // bits. The code must stay below 256, or it spills into the key part and no entry
            // matches. Example: adjusted key 20 with code 50 gives 20 * 256 + 50 = 5170.
            key = key * 256 + e.PlatformKeyCode;

            // Unshifted presses use the negated value, so one physical key has one entry per Shift
            // state: 5170 becomes -5170.
            if (!KeyboardUtil.Shift)
                key *= -1;

            char c;
            // Keys with no entry in the map produce null rather than a string.
            if (GetCharacterMap().TryGetValue(key, out c))
                return new string(c, 1);
            else
                return null;
        }

        // build character map
        private static Dictionary<int, char> _charMap;

        /// <summary>
        /// Built once on first use and then reused. Keys follow the packing in GetKeyString:
        /// negative for unshifted characters, positive for shifted ones.
        /// </summary>
        private static Dictionary<int, char> GetCharacterMap()
        {
            if (_charMap == null)
            {
                _charMap = new Dictionary<int, char>();
                _charMap[-2336] = ' ';
                _charMap[-5168] = '0';
                _charMap[-5425] = '1';
                _charMap[-5682] = '2';
                _charMap[-5939] = '3';
                _charMap[-6196] = '4';
                _charMap[-6453] = '5';
                _charMap[-6710] = '6';
                _charMap[-6967] = '7';
                _charMap[-7224] = '8';
                _charMap[-7481] = '9';
                _charMap[-7745] = 'a';
                _charMap[-8002] = 'b';
                _charMap[-8259] = 'c';
                _charMap[-8516] = 'd';
                _charMap[-8773] = 'e';
                _charMap[-9030] = 'f';
                _charMap[-9287] = 'g';
                _charMap[-9544] = 'h';
                _charMap[-9801] = 'i';
                _charMap[-10058] = 'j';
                _charMap[-10315] = 'k';
                _charMap[-10572] = 'l';
                _charMap[-10829] = 'm';
                _charMap[-11086] = 'n';
                _charMap[-11343] = 'o';
                _charMap[-11600] = 'p';
                _charMap[-11857] = 'q';
                _charMap[-12114] = 'r';
                _charMap[-12371] = 's';
                _charMap[-12628] = 't';
                _charMap[-12885] = 'u';
                _charMap[-13142] = 'v';
                _charMap[-13399] = 'w';
                _charMap[-13656] = 'x';
                _charMap[-13913] = 'y';
                _charMap[-14170] = 'z';
                _charMap[-34234] = ';';
                _charMap[-34491] = '=';
                _charMap[-34748] = ',';
                _charMap[-35005] = '-';
                _charMap[-35262] = '.';
                _charMap[-35519] = '/';
                _charMap[-35776] = '`';
                _charMap[-36571] = '[';
                _charMap[-36828] = '\\';
                _charMap[-37085] = ']';
                _charMap[-37342] = '\'';
                _charMap[2336] = ' ';
                _charMap[5168] = ')';
                _charMap[5425] = '!';
                _charMap[5682] = '@';
                _charMap[5939] = '#';
                _charMap[6196] = '$';
                _charMap[6453] = '%';
                _charMap[6710] = '^';
                _charMap[6967] = '&';
                _charMap[7224] = '*';
                _charMap[7481] = '(';
                _charMap[7745] = 'A';
                _charMap[8002] = 'B';
                _charMap[8259] = 'C';
                _charMap[8516] = 'D';
                _charMap[8773] = 'E';
                _charMap[9030] = 'F';
                _charMap[9287] = 'G';
                _charMap[9544] = 'H';
                _charMap[9801] = 'I';
                _charMap[10058] = 'J';
                _charMap[10315] = 'K';
                _charMap[10572] = 'L';
                _charMap[10829] = 'M';
                _charMap[11086] = 'N';
                _charMap[11343] = 'O';
                _charMap[11600] = 'P';
                _charMap[11857] = 'Q';
                _charMap[12114] = 'R';
                _charMap[12371] = 'S';
                _charMap[12628] = 'T';
                _charMap[12885] = 'U';
                _charMap[13142] = 'V';
                _charMap[13399] = 'W';
                _charMap[13656] = 'X';
                _charMap[13913] = 'Y';
                _charMap[14170] = 'Z';
                _charMap[34234] = ':';
                _charMap[34491] = '+';
                _charMap[34748] = '<';
                _charMap[35005] = '_';
                _charMap[35262] = '>';
                _charMap[35519] = '?';
                _charMap[35776] = '~';
                _charMap[36571] = '{';
                _charMap[36828] = '|';
                _charMap[37085] = '}';
                _charMap[37342] = '"';

                // Get NumPad Symbols

                //numpad 0
                _charMap[-17504] = '0';

                //numpad 1
                _charMap[-17761] = '1';

                //numpad 2
                _charMap[-18018] = '2';

                //numpad 3
                _charMap[-18275] = '3';

                //numpad 4
                _charMap[-18532] = '4';

                //numpad 5
                _charMap[-18789] = '5';

                //numpad 6
                _charMap[-19046] = '6';

                //numpad 7
                _charMap[-19303] = '7';

                //numpad 8
                _charMap[-19560] = '8';

                //numpad 9
                _charMap[-19817] = '9';

                //numpad +
                _charMap[-20331] = '+';

                //numpad -
                _charMap[-20589] = '-';

                //numpad /
                _charMap[-21103] = '/';

                //numpad *
                _charMap[-20074] = '*';

                //numpad .
                _charMap[-20846] = '.';
            }
            return _charMap;
        }

        /// <summary>
        /// Reverse lookup from a character to packed key data. Abs drops the Shift sign, then the
        /// high part goes to Key and the low 8 bits to PlatformKeyCode. A character listed more
        /// than once, such as a digit on the main row and on the number pad, resolves to whichever
        /// entry the enumeration reaches first.
        /// </summary>
        internal static C1KeyEventArgs GetKeyArgs(char c)
        {
            foreach (var kvp in GetCharacterMap())
                if (kvp.Value == c)
                    return new C1KeyEventArgs()
                    {
                        Key = (Key)(System.Math.Abs(kvp.Key) >> 8),
                        PlatformKeyCode = System.Math.Abs(kvp.Key) & 255
                    };

            // A character absent from the map yields default arguments, not null.
            return new C1KeyEventArgs();
        }

    }
}
