using System;

namespace VideoOS.Toolkit.NetCore {
    public partial class Property
    {
        /// <summary>
        /// False when the native lookup found no property of that name (a null pointer).
        /// </summary>
        public bool IsValid() {
            return _pProperty != IntPtr.Zero;
        }
    }
}
