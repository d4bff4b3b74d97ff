using System;
using System.Windows.Input;

namespace C1.WPF.Core
{
    /// <summary>
    /// A key event reduced to the key and its platform key code, so that KeyboardUtil can map it
    /// to a character; the original event, if any, stays in Args.
    /// </summary>
    public class C1KeyEventArgs : EventArgs
    {
        public C1KeyEventArgs()
        {
        }

        /// <summary>
        /// Takes the key and its virtual-key code from a WPF key event.
        /// </summary>
        public C1KeyEventArgs(KeyEventArgs args)
        {
            Args = args;
            Key = args.Key;
        }

        private Key _key;

        /// <summary>
        /// The key; setting it also sets PlatformKeyCode to the key's virtual-key code.
        /// </summary>
        public Key Key
        {
            get { return _key; }
            set
            {
                _key = value;
                PlatformKeyCode = KeyInterop.VirtualKeyFromKey(value);
            }
        }

        /// <summary>
        /// The virtual-key code of the key, below 256.
        /// </summary>
        public int PlatformKeyCode { get; set; }

        /// <summary>
        /// The WPF key event this instance was made from, or null.
        /// </summary>
        public KeyEventArgs Args { get; set; }
    }
}
