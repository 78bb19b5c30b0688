namespace CyteRen
{
    using System;
    using System.Runtime.InteropServices;

    public class Init : IDisposable
    {
        protected unsafe CInterface* Interface;

        public Init()
        {
        }

        private void Cleanup()
        {
        }

        /// <summary>
        /// Returns true only when the driver returned a non-null handle.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool OpenScanner()
        {
            CInterface* interfacePtr = Module1.OpenDriver();
            // Stored even when null, so a failed open replaces any handle kept from an earlier
            // call.
            this.Interface = interfacePtr;
            byte num = (interfacePtr == null) ? ((byte) 0) : ((byte) 1);
            return (num != 0);
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            return;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            return;
        }
    }
}
