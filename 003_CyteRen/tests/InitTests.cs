using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using CyteRen;
using Xunit;

public class InitTests : IDisposable
{
	readonly string folder = Path.Combine(Path.GetTempPath(), "CyteRenTests", Guid.NewGuid().ToString("N"));
	readonly List<KeyValuePair<int, string>> progress = new List<KeyValuePair<int, string>>();
	readonly BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };

	public InitTests()
	{
		Directory.CreateDirectory(folder);
		string settings = Path.Combine(folder, "scanner.txt");
		// ProductId 61 is read as hex, so the product id is 0x61, which GetDeviceInfo kind 3
		// returns as "0061".
		File.WriteAllLines(settings, new[] { "VendorId=04B4", "ProductId=61", "Manufacturer=Acme", "Product=Model One", "Serial=M1 SN 12345" });
		Environment.SetEnvironmentVariable("CYTEREN_SCANNER", settings);
		worker.ProgressChanged += (s, e) => progress.Add(new KeyValuePair<int, string>(e.ProgressPercentage, (string)e.UserState));
	}

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("CYTEREN_SCANNER", null);
		Directory.Delete(folder, true);
	}

	/// <summary>
	/// The open is asserted here, so a test fails at once when no scanner is attached.
	/// </summary>
	static Init Opened()
	{
		Init scanner = new Init();
		Assert.True(scanner.OpenScanner());
		return scanner;
	}

	static void LoadSupportFirmware(Init scanner)
	{
		scanner.Reset8051(true);
		scanner.DownloadOriginalMemory();
		scanner.UploadSupportFirmware();
		scanner.Reset8051(false);
	}

	[Fact]
	public void OpenScannerIsTrueOnlyWithAScannerAttached()
	{
		Assert.True(new Init().OpenScanner());
		Environment.SetEnvironmentVariable("CYTEREN_SCANNER", Path.Combine(folder, "none.txt"));
		// Naming a file that does not exist leaves no scanner attached, so the driver gives null
		// and OpenScanner is false.
		Assert.False(new Init().OpenScanner());
	}

	[Fact]
	public void GetDeviceInfoAnswersEachKind()
	{
		Init scanner = Opened();
		Assert.Equal("Acme", scanner.GetDeviceInfo(0, 1033));
		Assert.Equal("Model One", scanner.GetDeviceInfo(1, 1033));
		Assert.Equal("M1 SN 12345", scanner.GetDeviceInfo(2, 1033));
		string productId = scanner.GetDeviceInfo(3, 1033);
		Assert.Equal("0061", productId);
		Assert.Equal(0x61, int.Parse(productId, NumberStyles.HexNumber));
		Assert.Equal("61", productId.Substring(2, 2));
		Assert.False(string.IsNullOrEmpty(scanner.GetDeviceInfo(4, 1033)));
		Assert.Equal("Model One", scanner.GetDeviceInfo(5, 1033));
		scanner.CloseScanner();
	}

	[Fact]
	public void ProgrammingWritesAndVerifiesFirmwareAndSettings()
	{
		// Fixed seeds give the same bytes on every run.
		byte[] firmware = new byte[300];
		new Random(1).NextBytes(firmware);
		string file = Path.Combine(folder, "firmware.iic");
		File.WriteAllBytes(file, firmware);
		byte[] settings = new byte[200];
		new Random(2).NextBytes(settings);

		Init scanner = Opened();
		LoadSupportFirmware(scanner);
		scanner.WriteI2C(32162, file, firmware.Length, worker);
		Assert.True(scanner.VerifyI2C(32162, (ushort)firmware.Length, firmware, true, worker));
		// Only the first 50 of the 200 settings bytes are written and then verified.
		scanner.WriteI2C(32164, (short)50, settings, worker);
		Assert.True(scanner.VerifyI2C(32164, 50, settings, false, worker));

		Assert.Contains(new KeyValuePair<int, string>(0, "Writing the firmware"), progress);
		Assert.Contains(new KeyValuePair<int, string>(21, "Writing the firmware"), progress);
		Assert.Contains(new KeyValuePair<int, string>(0, "Verifying the settings"), progress);
		Assert.All(progress, p => Assert.InRange(p.Key, 0, 100));
	}

	[Fact]
	public void VerifyI2CIsFalseWhenTheBytesDiffer()
	{
		byte[] settings = { 0x12, 0, 0xB4, 0x04, 0x61, 0, 4, 3, 9, 4 };
		Init scanner = Opened();
		LoadSupportFirmware(scanner);
		scanner.WriteI2C(32164, (short)settings.Length, settings, worker);
		// Flipping the low bit turns the last byte from 4 into 5, so the bytes read back no longer
		// match.
		settings[9] ^= 1;
		Assert.False(scanner.VerifyI2C(32164, (ushort)settings.Length, settings, false, worker));
	}

	[Fact]
	public void DriverRefusalsBecomeCyteRenExceptions()
	{
		Init scanner = new Init();
		Assert.Throws<CyteRenException>(() => scanner.GetDeviceInfo(0, 1033));
		Assert.True(scanner.OpenScanner());
		Assert.Throws<CyteRenException>(() => scanner.WriteI2C(32164, (short)1, new byte[] { 1 }, worker));
		scanner.CloseScanner();
		Assert.Throws<CyteRenException>(() => scanner.GetDeviceInfo(3, 1033));
	}
}
