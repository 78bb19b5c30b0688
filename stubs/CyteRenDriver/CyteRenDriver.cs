// Stand-in for the scanner's USB driver and for the scanner itself (an 8051-based USB chip with
// I2C EEPROMs), which this machine lacks. Only the driver calls that CyteRen.Init needs.
//
// The attached scanner is described by the settings file that the environment variable
// CYTEREN_SCANNER names, one Key=Value a line: VendorId and ProductId (hex), Manufacturer, Product
// and Serial. Without that file no scanner is attached and OpenDriver returns null.
//
// The scanner keeps real state while the program runs: the 8051's reset line, its 16 KB of RAM and
// the bytes of each I2C device address. Calls answer 0, or an error code as the driver does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// The driver's handle to an opened scanner: an unmanaged block, as the driver hands it out.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct CInterface
{
	/// <summary>The device refused the request (a USB stall).</summary>
	public const int NotServed = 1;
	/// <summary>The request reaches past the memory it addresses.</summary>
	public const int OutOfRange = 2;

	/// <summary>The 8051's control register; bit 0 holds the chip in reset.</summary>
	public const ushort CPUCS = 0xE600;

	internal IntPtr scanner;

	private Scanner Device
	{
		get { return (Scanner)GCHandle.FromIntPtr(scanner).Target; }
	}

	public int GetDeviceDescriptor(out ushort vendorId, out ushort productId)
	{
		vendorId = Device.VendorId;
		productId = Device.ProductId;
		return 0;
	}

	/// <summary>
	/// Reads string descriptor 1 (manufacturer), 2 (product) or 3 (serial number) into descriptor:
	/// its length, type 3, then the text in UTF-16LE.
	/// </summary>
	public int GetStringDescriptor(byte index, ushort languageId, byte[] descriptor)
	{
		if (index < 1 || index > Device.Strings.Length)
		{
			return NotServed;
		}
		byte[] text = Encoding.Unicode.GetBytes(Device.Strings[index - 1]);
		if (text.Length + 2 > descriptor.Length || text.Length + 2 > 255)
		{
			return OutOfRange;
		}
		descriptor[0] = (byte)(text.Length + 2);
		descriptor[1] = 3;
		Buffer.BlockCopy(text, 0, descriptor, 2, text.Length);
		return 0;
	}

	public string DriverName
	{
		get { return "CyteRenDriver stand-in"; }
	}

	/// <summary>The description the bus reports for the device: its product string.</summary>
	public string DeviceDescription
	{
		get { return Device.Strings[1]; }
	}

	/// <summary>
	/// Writes the 8051's RAM, or its CPUCS register. RAM takes code only while the chip is held in
	/// reset; this stand-in cannot run 8051 code, so code loaded then counts as the support
	/// firmware once the chip runs.
	/// </summary>
	public int WriteRam(ushort address, byte[] data, int count)
	{
		Scanner device = Device;
		if (address == CPUCS && count == 1)
		{
			device.ResetHeld = (data[0] & 1) != 0;
			return 0;
		}
		if (!device.ResetHeld)
		{
			return NotServed;
		}
		if (address + count > device.Ram.Length)
		{
			return OutOfRange;
		}
		Buffer.BlockCopy(data, 0, device.Ram, address, count);
		device.FirmwareLoaded = true;
		return 0;
	}

	public int ReadRam(ushort address, byte[] data, int count)
	{
		if (address + count > Device.Ram.Length)
		{
			return OutOfRange;
		}
		Buffer.BlockCopy(Device.Ram, address, data, 0, count);
		return 0;
	}

	public int WriteI2C(ushort deviceAddress, int address, byte[] data, int count)
	{
		byte[] memory;
		int status = I2CDevice(deviceAddress, address, count, out memory);
		if (status == 0)
		{
			Buffer.BlockCopy(data, 0, memory, address, count);
		}
		return status;
	}

	public int ReadI2C(ushort deviceAddress, int address, byte[] data, int count)
	{
		byte[] memory;
		int status = I2CDevice(deviceAddress, address, count, out memory);
		if (status == 0)
		{
			Buffer.BlockCopy(memory, address, data, 0, count);
		}
		return status;
	}

	/// <summary>
	/// I2C requests are served by the support firmware, so only while it is loaded and the 8051
	/// runs. Each device address holds 64 KB, erased (0xFF) at first.
	/// </summary>
	private int I2CDevice(ushort deviceAddress, int address, int count, out byte[] memory)
	{
		Scanner device = Device;
		memory = null;
		if (!device.FirmwareLoaded || device.ResetHeld)
		{
			return NotServed;
		}
		if (!device.I2C.TryGetValue(deviceAddress, out memory))
		{
			memory = new byte[0x10000];
			for (int i = 0; i < memory.Length; i++)
			{
				memory[i] = 0xFF;
			}
			device.I2C[deviceAddress] = memory;
		}
		return address + count > memory.Length ? OutOfRange : 0;
	}
}

/// <summary>
/// The scanner: its identity from the settings file, and its state.
/// </summary>
internal class Scanner
{
	public ushort VendorId;
	public ushort ProductId;
	/// <summary>Manufacturer, product and serial number.</summary>
	public string[] Strings;
	public bool ResetHeld;
	public bool FirmwareLoaded;
	public readonly byte[] Ram = new byte[0x4000];
	public readonly Dictionary<ushort, byte[]> I2C = new Dictionary<ushort, byte[]>();
}

public static unsafe class Module1
{
	/// <summary>The scanners seen so far, by settings file: each keeps its state while attached.</summary>
	private static readonly Dictionary<string, Scanner> attached = new Dictionary<string, Scanner>();

	/// <summary>
	/// Opens the attached scanner; null when there is none.
	/// </summary>
	public static CInterface* OpenDriver()
	{
		string settings = Environment.GetEnvironmentVariable("CYTEREN_SCANNER");
		if (string.IsNullOrEmpty(settings) || !File.Exists(settings))
		{
			return null;
		}
		settings = Path.GetFullPath(settings);
		Scanner scanner;
		if (!attached.TryGetValue(settings, out scanner))
		{
			Dictionary<string, string> values = new Dictionary<string, string>();
			foreach (string line in File.ReadAllLines(settings))
			{
				int equals = line.IndexOf('=');
				if (equals > 0)
				{
					values[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
				}
			}
			scanner = new Scanner();
			scanner.VendorId = ushort.Parse(values["VendorId"], NumberStyles.HexNumber);
			scanner.ProductId = ushort.Parse(values["ProductId"], NumberStyles.HexNumber);
			scanner.Strings = new[] { values["Manufacturer"], values["Product"], values["Serial"] };
			attached[settings] = scanner;
		}
		CInterface* driver = (CInterface*)Marshal.AllocHGlobal(sizeof(CInterface));
		driver->scanner = GCHandle.ToIntPtr(GCHandle.Alloc(scanner));
		return driver;
	}

	public static void CloseDriver(CInterface* driver)
	{
		GCHandle.FromIntPtr(driver->scanner).Free();
		Marshal.FreeHGlobal((IntPtr)driver);
	}
}
