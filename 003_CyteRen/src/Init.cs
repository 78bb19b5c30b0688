namespace CyteRen
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;

    public class Init : IDisposable
    {
        protected unsafe CInterface* Interface;

        /// <summary>
        /// Bytes moved by one driver request to the I2C devices.
        /// </summary>
        private const int ChunkSize = 64;

        /// <summary>
        /// Placeholder for the chip's EEPROM support firmware, loaded at address 0 of the 8051's
        /// RAM; the image that serves the I2C requests on the real chip is not part of these
        /// sources. This one only loops in place (SJMP $).
        /// </summary>
        private static readonly byte[] SupportFirmware = { 0x80, 0xFE };

        /// <summary>
        /// The 8051's RAM as DownloadOriginalMemory read it.
        /// </summary>
        private byte[] originalMemory;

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

        public unsafe void CloseScanner()
        {
            if (this.Interface != null)
            {
                Module1.CloseDriver(this.Interface);
                this.Interface = null;
            }
        }

        /// <summary>
        /// Kinds as WizardData.DevInfo numbers them: manufacturer, product and serial strings,
        /// the product id as 4 upper-case hex digits, the driver's name and the device description.
        /// </summary>
        public unsafe string GetDeviceInfo(int kind, ushort languageId)
        {
            CInterface* driver = this.Driver();
            switch (kind)
            {
                case 0:
                case 1:
                case 2:
                    byte[] descriptor = new byte[255];
                    Check(driver->GetStringDescriptor((byte)(kind + 1), languageId, descriptor), "Reading string descriptor " + (kind + 1));
                    return Encoding.Unicode.GetString(descriptor, 2, descriptor[0] - 2);
                case 3:
                    ushort vendorId, productId;
                    Check(driver->GetDeviceDescriptor(out vendorId, out productId), "Reading the device descriptor");
                    return productId.ToString("X4");
                case 4:
                    return driver->DriverName;
                case 5:
                    return driver->DeviceDescription;
                default:
                    throw new CyteRenException("Unknown kind of device information: " + kind);
            }
        }

        /// <summary>
        /// Holds the 8051 in reset (true) or lets it run (false), through its CPUCS register.
        /// </summary>
        public unsafe void Reset8051([MarshalAs(UnmanagedType.U1)] bool hold)
        {
            Check(this.Driver()->WriteRam(CInterface.CPUCS, new byte[] { hold ? (byte)1 : (byte)0 }, 1), "Resetting the 8051");
        }

        public unsafe void DownloadOriginalMemory()
        {
            byte[] memory = new byte[0x4000];
            Check(this.Driver()->ReadRam(0, memory, memory.Length), "Reading the 8051's memory");
            this.originalMemory = memory;
        }

        public unsafe void UploadSupportFirmware()
        {
            Check(this.Driver()->WriteRam(0, SupportFirmware, SupportFirmware.Length), "Loading the support firmware");
        }

        /// <summary>
        /// Writes the first length bytes of the file to the I2C device.
        /// </summary>
        public void WriteI2C(ushort device, string fileName, int length, BackgroundWorker worker)
        {
            byte[] image = File.ReadAllBytes(fileName);
            if (image.Length < length)
            {
                throw new CyteRenException(fileName + " holds fewer than " + length + " bytes");
            }
            this.Write(device, image, length, "Writing the firmware", worker);
        }

        public void WriteI2C(ushort device, short count, byte[] buffer, BackgroundWorker worker)
        {
            this.Write(device, buffer, count, "Writing the settings", worker);
        }

        /// <summary>
        /// Reads length bytes back from the I2C device; true only when they equal the first length
        /// bytes of buffer. flag is true when buffer is the firmware image and false when it is a
        /// settings block; it names what is verified in the progress text.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool VerifyI2C(ushort device, ushort length, byte[] buffer, [MarshalAs(UnmanagedType.U1)] bool flag, BackgroundWorker worker)
        {
            CInterface* driver = this.Driver();
            byte[] chunk = new byte[ChunkSize];
            bool same = buffer.Length >= length;
            InChunks(length, flag ? "Verifying the firmware" : "Verifying the settings", worker, (offset, count) =>
            {
                Check(driver->ReadI2C(device, offset, chunk, count), "Reading I2C device " + device);
                for (int i = 0; same && i < count; i++)
                {
                    same = chunk[i] == buffer[offset + i];
                }
            });
            return same;
        }

        private unsafe void Write(ushort device, byte[] data, int length, string status, BackgroundWorker worker)
        {
            CInterface* driver = this.Driver();
            byte[] chunk = new byte[ChunkSize];
            InChunks(length, status, worker, (offset, count) =>
            {
                Buffer.BlockCopy(data, offset, chunk, 0, count);
                Check(driver->WriteI2C(device, offset, chunk, count), "Writing I2C device " + device);
            });
        }

        /// <summary>
        /// Hands length bytes to transfer in driver-sized chunks (offset, count), reporting the
        /// progress before each chunk and 100 at the end.
        /// </summary>
        private static void InChunks(int length, string status, BackgroundWorker worker, Action<int, int> transfer)
        {
            for (int offset = 0; offset < length; offset += ChunkSize)
            {
                worker.ReportProgress(offset * 100 / length, status);
                transfer(offset, Math.Min(ChunkSize, length - offset));
            }
            worker.ReportProgress(100, status);
        }

        private unsafe CInterface* Driver()
        {
            if (this.Interface == null)
            {
                throw new CyteRenException("The scanner is not open");
            }
            return this.Interface;
        }

        private static void Check(int status, string action)
        {
            if (status != 0)
            {
                throw new CyteRenException(action + " failed: driver error " + status);
            }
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
