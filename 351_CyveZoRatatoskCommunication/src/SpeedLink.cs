/*
 * Drives a SpeedLink USB adapter through Windows DeviceIoControl calls on a file handle, exposing
 * two I2C sides for sending, receiving and setting bus speed. Open creates the handle and
 * configures the driver. It then checks the pipe count and firmware string, reloads firmware from
 * an Intel HEX resource when needed, powers the bus and sets both sides to 100 kHz. Every transfer
 * holds deviceLock and checks that the instance is open and not disposed. Payloads longer than one
 * control stage are split across a vendor request and up to two bulk pipes. Native buffers are
 * allocated per call and freed in finally blocks.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Threading;
using NLog;
using CyveZo.Ratatosk.Communication.Properties;
using CyveZo.Ratatosk.Extensions;
using CyveZo.Ratatosk.Windows;

namespace CyveZo.Ratatosk.Communication
{
  /// <summary>
  /// Implements <see cref="ICommunicationDevice"/> for using the SpeedLink.
  /// </summary>
  public class SpeedLink : I2CCommunicationDevice
  {
    private static readonly Logger Logger = LogManager.GetLogger("Communication.LowLevel");

    /// <summary>
    /// Shared by all instances and set once in the static constructor. It supplies device paths,
    /// the list of device IDs and the presence check used while reopening after a firmware
    /// download.
    /// </summary>
    private static readonly SpeedLinkEnumerator SpeedLinkEnumerator;

    /// <summary>
    /// Null whenever the device is closed. Open, Close and DownloadFirmware replace it, and every
    /// DeviceIoControl helper takes its raw handle, so it must be non-null before any helper runs.
    /// </summary>
    private FileStream fileStream;
    /// <summary>
    /// Payload limit of one transfer stage. Each bulk pipe carries up to 64 bytes. The control
    /// stage carries 64 bytes on send and 63 on receive, because the reply's first byte is the
    /// acknowledge. These limits give MaxSendBytes 129 and MaxReceiveBytes 191.
    /// </summary>
    private const int MaxBulkSendReceiveBytes = 64;

    /// <summary>
    /// Inputs for GetControlCode, which packs them in the Windows CTL_CODE bit layout. Each IOCTL
    /// below is named by its offset from the function index 0x800.
    /// </summary>
    private const uint FileDeviceUnknown = 0x00000022;
    private const uint Fx2IoctlIndex = 0x800;
    private const uint MethodBuffered = 0;
    private const uint MethodInDirect = 1;
    private const uint MethodOutDirect = 2;
    private const uint FileAnyAccess = 0;

    /// <summary>
    /// Each code is computed once during type initialization by GetControlCode. The bulk read and
    /// write codes use the direct transfer methods; the others are buffered.
    /// </summary>
    private static uint IOCTL_FX2_VENDOR_REQUEST = GetControlCode(FileDeviceUnknown, Fx2IoctlIndex + 2, MethodBuffered, FileAnyAccess);
    private static uint IOCTL_FX2_GET_PIPE_INFO = GetControlCode(FileDeviceUnknown, Fx2IoctlIndex + 9, MethodBuffered, FileAnyAccess);
    private static uint IOCTL_FX2_RESETPIPE = GetControlCode(FileDeviceUnknown, Fx2IoctlIndex + 10, MethodBuffered, FileAnyAccess);
    private static uint IOCTL_FX2_BULK_READ = GetControlCode(FileDeviceUnknown, Fx2IoctlIndex + 14, MethodOutDirect, FileAnyAccess);
    private static uint IOCTL_FX2_BULK_WRITE = GetControlCode(FileDeviceUnknown, Fx2IoctlIndex + 15, MethodInDirect, FileAnyAccess);
    private static uint IOCTL_FX2_VENDOR_DEVICE_REQUEST_OUT = GetControlCode(FileDeviceUnknown, Fx2IoctlIndex + 18, MethodInDirect, FileAnyAccess);
    private static uint IOCTL_FX2_VENDOR_DEVICE_REQUEST_IN = GetControlCode(FileDeviceUnknown, Fx2IoctlIndex + 19, MethodBuffered, FileAnyAccess);
    private static uint IOCTL_MINICOM_SET_MULTIPLE_OPEN = GetControlCode(FileDeviceUnknown, Fx2IoctlIndex + 20, MethodBuffered, FileAnyAccess);
    private static uint IOCTL_MINICOM_SET_TIMEOUT = GetControlCode(FileDeviceUnknown, Fx2IoctlIndex + 22, MethodBuffered, FileAnyAccess);

    /// <summary>
    /// First byte of a vendor request. The constants ending in RIGHT are base values to which the
    /// numeric value of a Side is added, so one constant covers both I2C sides. Acknowledge is the
    /// byte the device puts first in a reply on success.
    /// </summary>
    private const byte CMD_UNKNOWNCOMMANDFIXMYNAME = 0xA0;
    private const byte CMD_GETFIRMWAREINFO = 0xB0;
    private const byte CMD_SEND3BYTESRIGHT = 0xB1;
    private const byte CMD_READNBYTESRIGHT = 0xB3;
    private const byte CMD_I2C_SPEEDRIGHT = 0xB5;
    private const byte CMD_WRITENBYTESRIGHT = 0xB7;
    private const byte CMD_SETPINSRIGHT = 0xB9;
    private const byte CMD_FORCESUSPEND = 0xBB;
    private const byte CMD_SYNCHRONIZE = 0xC0;
    private const byte Acknowledge = 0x01;

    /// <summary>
    /// Bulk pipe indexes passed to the driver. Output pipes carry send payload beyond the control
    /// stage, and input pipes carry received payload beyond it.
    /// </summary>
    private const int LowOutputPipeNumber = 0;
    private const int HighOutputPipeNumber = 1;
    private const int LowInputPipeNumber = 2;
    private const int HighInputPipeNumber = 3;

    /// <summary>
    /// Input block for the bulk read, bulk write and pipe reset style requests: only the pipe
    /// number, marshalled as a 4-byte unsigned value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "BulkTransferControl comes from win32 driver and has a wierd field name.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "BulkTransferControl comes from win32 driver and has a wierd field name.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1517:CodeBlockMustNotBeginWithBlankLine", Justification = "This structure is crated by muation.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1307:AccessibleFieldsMustBeginWithUpperCaseLetter", Justification = "This structure is crated by muation.")]
    private class BulkTransferControl
    {
      public uint pipeNumber;
    }

    [SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1118:ParameterMustNotSpanMultipleLines", Justification = "Followed specification.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1309:FieldNamesMustNotBeginWithUnderscore", Justification = "Followed specification.")]
    private enum UsbDPipeType
    {

      Control = 0,
      Isochronous,
      Bulk,
      Interrupt
    }

    /// <summary>
    /// Marshalled view of the reply from the pipe-info request. With Pack = 1, NumberOfPipes
    /// follows the 8 header bytes and one pointer-sized handle. Only NumberOfPipes is ever read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1307:AccessibleFieldsMustBeginWithUpperCaseLetter", Justification = "This structure is crated by muation.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1517:CodeBlockMustNotBeginWithBlankLine", Justification = "This structure is crated by muation.")]
    private class UsbDInterfaceInformation
    {
      public ushort Length;
      public byte InterfaceNumber;
      public byte AlternateSetting;
      public byte Class;
      public byte SubClass;
      public byte Protocol;
      public byte Reserved;
      public IntPtr InterfaceHandle;
#pragma warning disable 414
      public uint NumberOfPipes;
      private IntPtr Pipes;
#pragma warning restore 414
    }

    /// <summary>
    /// Same layout with a second pointer-sized handle, which moves NumberOfPipes one pointer
    /// further in. GetNumberOfPipes picks this variant when the reply is longer than 96 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1307:AccessibleFieldsMustBeginWithUpperCaseLetter", Justification = "This structure is crated by muation.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1517:CodeBlockMustNotBeginWithBlankLine", Justification = "This structure is crated by muation.")]
    private class UsbDInterfaceInformation2
    {
      public ushort Length;
      public byte InterfaceNumber;
      public byte AlternateSetting;
      public byte Class;
      public byte SubClass;
      public byte Protocol;
      public byte Reserved;
      public IntPtr InterfaceHandle;
      public IntPtr InterfaceHandle2;
#pragma warning disable 414
      public uint NumberOfPipes;
      private IntPtr Pipes;
#pragma warning restore 414
    }

    /// <summary>
    /// Setup data of a vendor device request: a command byte, a 16-bit value and a 16-bit index.
    /// With default sequential layout the ushort fields align to 2, so it marshals as 6 bytes with
    /// a pad byte after request. Callers pack a second byte into the upper 8 bits of value and
    /// index.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "VendorDeviceRequestOut comes from win32 driver and has a wierd field name.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1307:AccessibleFieldsMustBeginWithUpperCaseLetter", Justification = "This structure is crated by muation.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1517:CodeBlockMustNotBeginWithBlankLine", Justification = "This structure is crated by muation.")]
    private class VendorDeviceRequestControl
    {
      public byte request;
      public ushort value;
      public ushort index;
    }

    [SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1118:ParameterMustNotSpanMultipleLines", Justification = "Followed specification.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1309:FieldNamesMustNotBeginWithUnderscore", Justification = "Followed specification.")]
    private enum CpuControl
    {
      Start = 0,
      Stop
    }

    [SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1118:ParameterMustNotSpanMultipleLines", Justification = "Followed specification.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1309:FieldNamesMustNotBeginWithUnderscore", Justification = "Followed specification.")]
    private enum PowerControl
    {
      On = 0,
      Off
    }

    /// <summary>
    /// Request block for the plain vendor request IOCTL, used only by ControlCpu. Pack = 1 makes it
    /// 9 bytes: request, value, index, length, direction and one data byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "VendorDeviceRequestOut comes from win32 driver and has a wierd field name.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1307:AccessibleFieldsMustBeginWithUpperCaseLetter", Justification = "This structure is crated by muation.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1517:CodeBlockMustNotBeginWithBlankLine", Justification = "This structure is crated by muation.")]
    private class VendorRequestIn
    {
      public byte bRequest;
      public short wValue;
      public short wIndex;
      public short wLength;
      public byte direction;
      public byte bData;
    }

    /// <summary>
    /// Assigned to Sides by every instance constructor. DownloadFirmware merges it into one side
    /// value when it reports a failed download.
    /// </summary>
    private static readonly Side[] AllowedSides = new[] { Side.Left, Side.Right };

    /// <summary>
    /// Set by Dispose. Transfers check it before touching the handle; Open and Close do not check
    /// it.
    /// </summary>
    private bool disposed;
    /// <summary>
    /// Serializes the public entry points' use of fileStream. Because of it, the synchronize,
    /// control and bulk steps of one transfer cannot interleave with another thread's.
    /// </summary>
    private readonly object deviceLock = new object();

    static SpeedLink()
    {
      // The as cast yields null when the reflector returns something other than a
      // SpeedLinkEnumerator. In that case the constructors and DeviceIds dereference null on first
      // use.
      SpeedLinkEnumerator = CommunicationReflector.Instance.GetEnumerator(typeof(SpeedLink)) as SpeedLinkEnumerator;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SpeedLink" /> class.
    /// </summary>
    public SpeedLink()
      : this(0)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SpeedLink" /> class.
    /// </summary>
    /// <param name="instance">The instance.</param>
    public SpeedLink(int instance)
    {
      // The instance index picks an enumerated adapter. It is turned into a device path here and
      // into the ID string, so instance 2 becomes the ID ("SpeedLink", "2"). No handle exists
      // until Open runs.
      this.Enumerator = SpeedLinkEnumerator;
      this.Sides = AllowedSides;
      this.DevicePath = this.Enumerator.GetDevicePath(instance);
      this.Instance = instance;
      this.CommunicationDeviceId = new CommunicationDeviceId("SpeedLink", instance.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SpeedLink" /> class.
    /// </summary>
    /// <param name="instanceName">Name of the instance.</param>
    public SpeedLink(string instanceName)
    {
      this.Enumerator = SpeedLinkEnumerator;
      this.Sides = AllowedSides;
      this.DevicePath = this.Enumerator.GetDevicePath(instanceName);
      // int.Parse uses the current culture and throws FormatException for a non-numeric name.
      // GetDevicePath has already been called with that name by then.
      this.Instance = int.Parse(instanceName);
      this.CommunicationDeviceId = new CommunicationDeviceId("SpeedLink", instanceName);
    }

    /// <summary>
    /// Gets a list of SpeedLink device IDs.
    /// </summary>
    /// <value>
    /// The device ids.
    /// </value>
    public static ReadOnlyCollection<CommunicationDeviceId> DeviceIds
    {
      get
      {
        // Wraps the enumerator's list in a fresh read-only view on each call. The view reflects
        // that list rather than copying it.
        return new ReadOnlyCollection<CommunicationDeviceId>(SpeedLinkEnumerator.DeviceIds);
      }
    }

    /// <summary>
    /// Gets the maximum number of bytes that can be received.
    /// </summary>
    public override int MaxReceiveBytes
    {
      get
      {
        // 63 bytes in the control reply plus 64 on each of two input pipes, matching the split in
        // ReceiveCore.
        return 191;
      }
    }

    /// <summary>
    /// Gets the maximum number of bytes that can be sent.
    /// </summary>
    public override int MaxSendBytes
    {
      get
      {
        // 64 bytes on the first output pipe, 64 on the second, and one last byte carried inside
        // the vendor request, matching SendNBytes.
        return 129;
      }
    }

    /// <summary>
    /// Creates the receive command.
    /// </summary>
    /// <param name="side">The side.</param>
    /// <param name="addres">The addres.</param>
    /// <param name="array">The array.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="count">The count.</param>
    /// <returns>
    /// Instance..
    /// </returns>
    public override I2CReceiveCommand CreateReceiveCommand(Side side, byte addres, byte[] array, int offset, int count)
    {
      return new I2CReceiveCommand(side, this, addres, array, offset, count);
    }

    /// <summary>
    /// Creates the send command.
    /// </summary>
    /// <param name="side">The side.</param>
    /// <param name="addres">The addres.</param>
    /// <param name="array">The array.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="count">The count.</param>
    /// <returns>
    /// Instance.
    /// </returns>
    public override I2CSendCommand CreateSendCommand(Side side, byte addres, byte[] array, int offset, int count)
    {
      return new I2CSendCommand(side, this, addres, array, offset, count);
    }

    /// <summary>
    /// Creates the set speed command.
    /// </summary>
    /// <param name="side">The side.</param>
    /// <param name="speed">The speed.</param>
    /// <returns>
    /// Instance.
    /// </returns>
    public override SetI2CSpeedCommand CreateSetSpeedCommand(Side side, I2CSpeed speed)
    {
      return new SetI2CSpeedCommand(side, this, speed);
    }

    /// <summary>
    /// Powers off devices on SpeedLink.
    /// </summary>
    internal void PowerOff()
    {
      // Power is switched off first. WaitForDevice then probes with SynchronizeBuffers for up to 2
      // s, but its result is ignored and the handle is closed either way.
      this.ControlPower(PowerControl.Off);

      // Wait for windows to recognize that device is gone.
      this.WaitForDevice(2000);

      this.Close();
    }

    /// <summary>
    /// Probe loop that sleeps 100 ms before each try and returns true on the first
    /// SynchronizeBuffers that succeeds, swallowing every exception it throws. With 2000 ms it
    /// makes about 20 attempts before returning false. The elapsed time is checked after each try,
    /// so at least one attempt is always made.
    /// </summary>
    private bool WaitForDevice(int timeOutInMs)
    {
      DateTime startList = DateTime.Now;
      do
      {
        Thread.Sleep(100);
        try
        {
          // Device is up if we can SynchronizeBuffers.
          this.SynchronizeBuffers();

          return true;
        }
        // ReSharper disable once EmptyGeneralCatchClause
        catch
        {
        }
      }
      while ((DateTime.Now - startList).TotalMilliseconds < timeOutInMs);

      return false;
    }

    /// <summary>
    /// Closes communication with the communication device.
    /// </summary>
    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    public override void Close()
    {
      // The lock keeps Close from closing the stream under a running transfer. Setting the field
      // to null makes repeated Close calls no-ops and lets Open create a new handle.
      lock (this.deviceLock)
      {
        if (this.fileStream != null)
        {
          this.fileStream.Close();
          this.fileStream = null;
        }
      }
    }

    /// <summary>
    /// Opens communications with the communication device.
    /// </summary>
    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Communication layer should not hav exception types.")]
    [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "close() will not dispose(), and dispose() is not exposed.")]
    public override void Open()
    {
      lock (this.deviceLock)
      {
        // An already open device is left as is, so calling Open twice does nothing the second
        // time.
        if (this.fileStream == null)
        {
          try
          {
            // CreateFile opens the device path for writing only. All traffic then goes through
            // DeviceIoControl on the raw handle, never through FileStream reads or writes. The
            // FileStream constructor rejects an invalid handle with ArgumentException, which is
            // turned into a CommunicationException below.
            this.fileStream = new FileStream(
              UnsafeNativeMethods.CreateFile(
                this.DevicePath,
                FileAccess.Write,
                FileShare.Write,
                0,
                FileMode.Open,
                0,
                IntPtr.Zero),
              FileAccess.Write);
          }
          catch (ArgumentException ex)
          {
            Logger.Trace(ex, "I Speedlink open stream failed with argument exception");
            throw new CommunicationException(ex, Resources.CommunicationDeviceOpenFail, this.Name);
          }

          try
          {
            // Driver configuration comes first: it allows the device to be opened more than once
            // and sets the driver timeout to 7000 ms.
            this.SetMultipleOpen(true);
            this.SetTimeout(7000);

            // A zero pipe count leads straight to a firmware download; otherwise the firmware
            // string decides whether a download is needed.
            if (this.VerifyNumberOfPipes())
            {
              string firmwareInfo = this.GetFirmwareInfo();
              // Only a reply such as "minicom 1.4" matches. Any other text skips the version check
              // and keeps the current firmware.
              var firmwareRegex = new Regex(@"^minicom (\d+)\.(\d+)$", RegexOptions.ECMAScript);
              Match firmwareMatch = firmwareRegex.Match(firmwareInfo);
              if (firmwareMatch.Success)
              {
                var major = int.Parse(firmwareMatch.Groups[1].Value, CultureInfo.InvariantCulture);
                var minor = int.Parse(firmwareMatch.Groups[2].Value, CultureInfo.InvariantCulture);
                // Packs the version so it compares as one number. For example, 1.4 gives 0x10004,
                // which is below the 0x10005 threshold and triggers DownloadFirmware. Version 1.5
                // gives 0x10005 and 2.0 gives 0x20000, and both are accepted.
                var actualVersion = (major * 0x10000) + minor;
                if (actualVersion < 0x10005)
                {
                  Logger.Warn(string.Format("W Speedlink firmware too old. Is version {0}.{1}) but expects at least version 1.2. Attempting to update Firmware", major, minor));
                  this.DownloadFirmware();
                }
              }
            }
            else
            {
              Logger.Warn("W Failed to get requirered pipes for Speedlink connection. Attempting to update firmware");
              this.DownloadFirmware();
            }

            // Runs after any firmware download, so every successful Open leaves the bus powered
            // and both sides at 100 kHz.
            this.ControlPower(PowerControl.On);
            this.SetI2CSpeed(Side.Left, I2CSpeed.Speed100Khz);
            this.SetI2CSpeed(Side.Right, I2CSpeed.Speed100Khz);
          }
          catch (Exception ex)
          {
            // Any failure after the handle exists closes and clears it before rethrowing. A failed
            // Open therefore leaves the device closed, and a later Open starts over.
            Logger.Error(ex, "Speedlink Open() failed: " + ex.Message);
            this.fileStream.Close();
            this.fileStream = null;
            throw;
          }
        }
      }
    }

    /// <summary>
    /// Receives the bytes as core.
    /// </summary>
    /// <param name="side">The side.</param>
    /// <param name="address">The address.</param>
    /// <param name="array">The array.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="count">The count.</param>
    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    [SuppressMessage("Microsoft.Security", "CA5122:PInvokesShouldNotBeSafeCriticalFxCopRule", Justification = "It is not possible to demand UI permission and call component-only API.")]
    protected override void ReceiveCore(Side side, byte address, [Out, In] byte[] array, int offset, int count)
    {
      lock (this.deviceLock)
      {
        // Checks run under the lock in this order: not disposed, open, valid side, then a 7-bit
        // address.
        Validator.ValidateNotDisposed(this.disposed);
        this.ValidateOpen();
        this.ValidateSide(side);
        ValidateAddress(address);

        // Confirms that the device echoes a fresh random pair before the transfer starts. A
        // failure throws before any read request is sent.
        this.SynchronizeBuffers();

        int bytesOnControl = count;
        int bytesOnHighPipe = 0;
        int bytesOnLowPipe = 0;
        // Splits count into three stages. Up to 63 bytes come back in the control reply, the next
        // up to 64 from pipe LowInputPipeNumber, and the rest from HighInputPipeNumber. Example
        // count = 150: control 63, second stage 87 capped to 64, third stage 150 - 127 = 23. Each
        // bulk pipe that will be used is reset before the request.
        if (bytesOnControl > MaxBulkSendReceiveBytes - 1)
        {
          bytesOnControl = MaxBulkSendReceiveBytes - 1;

          bytesOnHighPipe = count - bytesOnControl;
          this.ResetPipe(LowInputPipeNumber);
        }

        if (bytesOnHighPipe > MaxBulkSendReceiveBytes)
        {
          bytesOnHighPipe = MaxBulkSendReceiveBytes;
          bytesOnLowPipe = count - (bytesOnControl + bytesOnHighPipe);
          this.ResetPipe(HighInputPipeNumber);
        }

        // value holds the control-stage byte count in its upper byte and the address in the lower.
        // index holds the third-stage count upper and the second-stage count lower. For count =
        // 150 and address 0x50: value 0x3F50, index 0x1740.
        var vendorDeviceRequest = new VendorDeviceRequestControl
          {
            request = (byte)(CMD_READNBYTESRIGHT + side),
            value = (ushort)((bytesOnControl << 8) + address),
            index = (ushort)((bytesOnLowPipe << 8) + bytesOnHighPipe)
          };

        IntPtr controlBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(VendorDeviceRequestControl)));
        // One extra byte, because the reply starts with the acknowledge byte followed by the
        // control-stage data.
        IntPtr returnBuffer = Marshal.AllocHGlobal(bytesOnControl + 1);
        try
        {
          Marshal.StructureToPtr(vendorDeviceRequest, controlBuffer, false);

          uint returned;
          // Input is the 6-byte setup block. The output buffer is sized to receive exactly the
          // acknowledge byte plus the control-stage data.
          if (!UnsafeNativeMethods.DeviceIoControl(
                fileStream.SafeFileHandle.DangerousGetHandle(),
                IOCTL_FX2_VENDOR_DEVICE_REQUEST_IN,
                controlBuffer,
                (uint)Marshal.SizeOf(typeof(VendorDeviceRequestControl)),
                returnBuffer,
                (uint)(bytesOnControl + 1),
                out returned,
                IntPtr.Zero))
          {
            int errorCode = Marshal.GetLastWin32Error();
            throw new WindowsCommunicationException(
                  string.Format(CultureInfo.CurrentCulture, Resources.CommunicationDeviceReceiveFail, this.Name), errorCode);
          }

          // A first byte other than Acknowledge means the device did not complete the read; the
          // exception carries the side.
          if (Marshal.ReadByte(returnBuffer) != Acknowledge)
          {
            throw new CommunicationException(side, Resources.CommunicationDeviceReceiveFail, this.Name);
          }

          // Skips the acknowledge byte and copies exactly bytesOnControl data bytes to the start
          // of the caller's range.
          Marshal.Copy(returnBuffer + 1, array, offset, bytesOnControl);
        }
        finally
        {
          Marshal.FreeHGlobal(controlBuffer);
          Marshal.FreeHGlobal(returnBuffer);
        }

        // The bulk stages follow the control request in order, each landing right after the
        // previous stage's bytes in the caller's array. The third stage is read only when the
        // second was used.
        if (bytesOnHighPipe > 0)
        {
          this.ReceiveBulkData(LowInputPipeNumber, array, offset + bytesOnControl, bytesOnHighPipe);

          if (bytesOnLowPipe > 0)
          {
            this.ReceiveBulkData(HighInputPipeNumber, array, offset + bytesOnControl + bytesOnHighPipe, bytesOnLowPipe);
          }
        }
      }
    }

    /// <summary>
    /// Sends bytes as core.
    /// </summary>
    /// <param name="side">The side.</param>
    /// <param name="address">The address.</param>
    /// <param name="array">The array.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="count">The count.</param>
    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    protected override void SendCore(Side side, byte address, byte[] array, int offset, int count)
    {
      lock (this.deviceLock)
      {
        Validator.ValidateNotDisposed(this.disposed);
        this.ValidateOpen();
        this.ValidateSide(side);
        ValidateAddress(address);

        // Exactly three bytes fit into the value and index fields of one vendor request, so no
        // bulk pipe or synchronization is involved. Every other count goes through the bulk path
        // in SendNBytes.
        if (count == 3)
        {
          Send3Bytes(side, address, array, offset);
        }
        else
        {
          this.SendNBytes(side, address, array, offset, count);
        }
      }
    }

    /// <summary>
    /// Sets the I2C speed of the given side of the device as core.
    /// </summary>
    /// <param name="side">The side.</param>
    /// <param name="speed">The speed.</param>
    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    protected override void SetI2CSpeedCore(Side side, I2CSpeed speed)
    {
      lock (this.deviceLock)
      {
        Validator.ValidateNotDisposed(this.disposed);
        this.ValidateOpen();
        this.ValidateSide(side);

        // Only these three speeds are accepted; any other value throws before anything is sent.
        if (speed != I2CSpeed.Speed400Khz
            && speed != I2CSpeed.Speed100Khz
            && speed != I2CSpeed.Slow)
        {
          throw new ArgumentOutOfRangeException("speed", speed, Resources.InvalidI2CSpeed);
        }

        // The command byte is the base speed command plus the side's numeric value. value selects
        // the speed code: Slow 3, 100 kHz 0, 400 kHz 1.
        var vendorDeviceRequest = new VendorDeviceRequestControl { request = (byte)(CMD_I2C_SPEEDRIGHT + side) };
        if (speed == I2CSpeed.Slow)
        {
          vendorDeviceRequest.value = 3;
        }
        else if (speed == I2CSpeed.Speed100Khz)
        {
          vendorDeviceRequest.value = 0;
        }
        else
        {
          vendorDeviceRequest.value = 1;
        }

        this.SendVendorDeviceRequestWithAcknowledge(vendorDeviceRequest, CyveZo.Ratatosk.Communication.SpeedLinkDriver.Properties.Resources.SpeedLinkSetI2CSpeedFail);
      }
    }

    /// <summary>
    /// Dispose the instance.
    /// </summary>
    /// <param name="disposing">Indicates whether Dispose() is interactively called.</param>
    protected override void Dispose(bool disposing)
    {
      // Repeated Dispose calls do nothing after the first.
      if (this.disposed)
      {
        return;
      }

      if (disposing)
      {
        // Under the lock the stream is disposed but the field keeps its reference. Later transfers
        // check the disposed flag, not a null field.
        lock (this.deviceLock)
        {
          if (this.fileStream != null)
          {
            this.fileStream.Dispose();
          }
        }
      }

      this.disposed = true;

      base.Dispose(disposing);
    }

    /// <summary>
    /// Writes one data byte through the plain vendor request IOCTL: 1 for Stop, 0 for Start, with
    /// wValue 0xE600 and wLength 1. DownloadFirmware brackets the RAM download between Stop and
    /// Start. No reply data is requested, so only the IOCTL result is checked.
    /// </summary>
    private void ControlCpu(CpuControl cpuControl)
    {
      VendorRequestIn vendorRequest = new VendorRequestIn
        {
          bRequest = CMD_UNKNOWNCOMMANDFIXMYNAME,
          wValue = unchecked((short)0xE600),
          wLength = 1,
          bData = (byte)((cpuControl == CpuControl.Stop) ? 1 : 0)
        };

      IntPtr vendorRequestBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(VendorRequestIn)));
      try
      {
        Marshal.StructureToPtr(vendorRequest, vendorRequestBuffer, false);

        uint returned;
        if (!UnsafeNativeMethods.DeviceIoControl(
              fileStream.SafeFileHandle.DangerousGetHandle(),
              IOCTL_FX2_VENDOR_REQUEST,
              vendorRequestBuffer,
              (uint)Marshal.SizeOf(typeof(VendorRequestIn)),
              IntPtr.Zero,
              0,
              out returned,
              IntPtr.Zero))
        {
          var errorCode = Marshal.GetLastWin32Error();
          throw new WindowsCommunicationException(CyveZo.Ratatosk.Communication.SpeedLinkDriver.Properties.Resources.SpeedLinkCpuControllFail, errorCode);
        }
      }
      finally
      {
        Marshal.FreeHGlobal(vendorRequestBuffer);
      }
    }

    /// <summary>
    /// Sends CMD_FORCESUSPEND with value 1 for On and 0 for Off and requires the acknowledge byte.
    /// Open and DownloadFirmware switch power on; PowerOff switches it off.
    /// </summary>
    private void ControlPower(PowerControl powerControl)
    {
      var vendorDeviceRequest = new VendorDeviceRequestControl
        {
          request = CMD_FORCESUSPEND,
          value = (ushort)((powerControl == PowerControl.On) ? 1 : 0)
        };

      this.SendVendorDeviceRequestWithAcknowledge(vendorDeviceRequest, CyveZo.Ratatosk.Communication.SpeedLinkDriver.Properties.Resources.SpeedLinkPowerControlFail);
    }

    /// <summary>
    /// Asks the shared enumerator whether this DevicePath is currently present. DownloadFirmware
    /// polls it before each reopen attempt.
    /// </summary>
    private bool IsSpeedLinkThere
    {
      get
      {
        return SpeedLinkEnumerator.IsSpeedLinkThere(this.DevicePath);
      }
    }

    /// <summary>
    /// Reloads the firmware into the adapter and reconnects. The order matters: CPU stop, RAM
    /// download, CPU start, and then the old handle is closed because the device must be reopened.
    /// Failures are logged and rethrown unchanged. The handle may then be closed but still
    /// non-null, and Open's catch clears it.
    /// </summary>
    private void DownloadFirmware()
    {
      Logger.Info("I Running DownloadFirmware()");
      try
      {
        // Stop CPU
        this.ControlCpu(CpuControl.Stop);

        // Download firmware
        this.ParseAndDownloadFirmware();

        // Start CPU.
        this.ControlCpu(CpuControl.Start);

        // Note: because of firmware update the device must be closed and reopened.
        this.fileStream.Close();

        // lastRetryException keeps the newest error from the retry loop so that the final
        // CommunicationException can carry it.
        var correctDeviceFound = false;
        Exception lastRetryException = null;
        DateTime startList = DateTime.Now;

        // Interpret the firmware (which takes a second but doesn't block) before reopening the device
        Thread.Sleep(1200);

        // Retries every 100 ms for about 15 s. Each pass reopens the handle only if the enumerator
        // sees the path, and accepts it only when it reports pipes. Otherwise the handle is closed
        // again in finally.
        do
        {
          try
          {
            if (this.IsSpeedLinkThere)
            {
              this.fileStream = new FileStream(
                 UnsafeNativeMethods.CreateFile(
                      this.DevicePath,
                      FileAccess.Write,
                      FileShare.Write,
                      0,
                      FileMode.Open,
                      0,
                      IntPtr.Zero),
                  FileAccess.Write);

              if (this.VerifyNumberOfPipes())
              {
                correctDeviceFound = true;
                break;
              }
            }
          }
          catch (Exception ex)
          {
            lastRetryException = ex;
          }
          finally
          {
            if (!correctDeviceFound)
            {
              this.fileStream.Close();
            }
          }

          // Checked after each attempt, so at least one reopen attempt is made even after the 1.2
          // s sleep.
          if ((DateTime.Now - startList).TotalMilliseconds > 15000)
          {
            break;
          }

          Thread.Sleep(100);
        }
        while (true);

        if (!correctDeviceFound)
        {
          // The error is reported for all sides at once, since the whole adapter is affected.
          throw new CommunicationException(this.Sides.MergeSides(), lastRetryException, string.Format(Resources.CommunicationDeviceFirmwareDownloadFail, this.Name));
        }

        // Reset Speedlink
        this.ControlPower(PowerControl.On);

        // Wait for the device to respond again.
        correctDeviceFound = this.WaitForDevice(2000);
        // A reopened device that does not echo the synchronization pair within 2 s counts as a
        // failed download.
        if (!correctDeviceFound)
        {
          throw new InvalidOperationException("Cannot Synchronize Buffers in SpeedLink");
        }
      }
      catch (Exception ex)
      {
        // Logs and rethrows the same exception, so Open's catch also sees it and closes the
        // handle.
        Logger.Error(ex, "DownloadFirmware error: " + ex.WalkInner());
        throw;
      }
    }

    /// <summary>
    /// Any nonzero pipe count is treated as usable; the pipe types and the exact count are not
    /// checked.
    /// </summary>
    private bool VerifyNumberOfPipes()
    {
      uint numberOfPipes = this.GetNumberOfPipes();
      return numberOfPipes != 0;
    }

    /// <summary>
    /// Sends data as the output payload of one vendor device request whose value is the target
    /// address, truncated to 16 bits. No acknowledge byte is read back; only the IOCTL result is
    /// checked.
    /// </summary>
    private void DownloadToRam(int address, byte[] data)
    {
      var vendorDeviceRequest = new VendorDeviceRequestControl { request = CMD_UNKNOWNCOMMANDFIXMYNAME, value = (ushort)address };

      IntPtr vendorDeviceRequestPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(VendorDeviceRequestControl)));
      IntPtr dataPtr = Marshal.AllocHGlobal(data.Length);

      try
      {
        Marshal.StructureToPtr(vendorDeviceRequest, vendorDeviceRequestPtr, false);
        Marshal.Copy(data, 0, dataPtr, data.Length);

        uint returned;
        if (!UnsafeNativeMethods.DeviceIoControl(
            fileStream.SafeFileHandle.DangerousGetHandle(),
            IOCTL_FX2_VENDOR_DEVICE_REQUEST_OUT,
            vendorDeviceRequestPtr,
            (uint)Marshal.SizeOf(typeof(VendorDeviceRequestControl)),
            dataPtr,
            (uint)data.Length,
            out returned,
            IntPtr.Zero))
        {
          int errorCode = Marshal.GetLastWin32Error();
          throw new WindowsCommunicationException(CyveZo.Ratatosk.Communication.SpeedLinkDriver.Properties.Resources.SpeedLinkDownloadToRamFail, errorCode);
        }
      }
      finally
      {
        Marshal.FreeHGlobal(vendorDeviceRequestPtr);
        Marshal.FreeHGlobal(dataPtr);
      }
    }

    /// <summary>
    /// Windows CTL_CODE layout: device type in bits 16-31, access in bits 14-15, function in bits
    /// 2-13 and transfer method in bits 0-1. For example, bulk write uses function 0x80F and method
    /// 1, giving (0x22 &lt;&lt; 16) | (0x80F &lt;&lt; 2) | 1 = 0x22203D.
    /// </summary>
    private static uint GetControlCode(uint deviceType, uint function, uint method, uint access)
    {
      return (deviceType << 16) | (access << 14) | (function << 2) | method;
    }

    /// <summary>
    /// Reads the firmware identification string into a 256-byte buffer. The first reply byte must
    /// be the acknowledge.
    /// </summary>
    private string GetFirmwareInfo()
    {
      var vendorDeviceRequest = new VendorDeviceRequestControl { request = CMD_GETFIRMWAREINFO };

      IntPtr vendorDeviceRequestPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(VendorDeviceRequestControl)));
      IntPtr firmwareStringPtr = Marshal.AllocHGlobal(256);

      try
      {
        Marshal.StructureToPtr(vendorDeviceRequest, vendorDeviceRequestPtr, false);

        uint returned;
        if (!UnsafeNativeMethods.DeviceIoControl(
            fileStream.SafeFileHandle.DangerousGetHandle(),
            IOCTL_FX2_VENDOR_DEVICE_REQUEST_IN,
            vendorDeviceRequestPtr,
            (uint)Marshal.SizeOf(vendorDeviceRequest),
            firmwareStringPtr,
            256,
            out returned,
            IntPtr.Zero))
        {
          int errorCode = Marshal.GetLastWin32Error();
          throw new WindowsCommunicationException(CyveZo.Ratatosk.Communication.SpeedLinkDriver.Properties.Resources.SpeedLinkGetFirmwareInformationFail, errorCode);
        }

        if (Marshal.ReadByte(firmwareStringPtr) != Acknowledge)
        {
          throw new CommunicationException(CyveZo.Ratatosk.Communication.SpeedLinkDriver.Properties.Resources.SpeedLinkGetFirmwareInformationFail);
        }

        // The string starts after the acknowledge byte and is returned - 2 characters long, so
        // both the acknowledge and the last returned byte are left out. Example: 14 bytes returned
        // gives a 12-character string from offsets 1 to 12.
        return Marshal.PtrToStringAnsi(firmwareStringPtr + 1, (int)returned - 2);
      }
      finally
      {
        Marshal.FreeHGlobal(vendorDeviceRequestPtr);
        Marshal.FreeHGlobal(firmwareStringPtr);
      }
    }

    /// <summary>
    /// Asks the driver for the interface information in a 1024-byte buffer and reads NumberOfPipes
    /// from whichever layout fits the reply size.
    /// </summary>
    private uint GetNumberOfPipes()
    {
      IntPtr returnBuffer = Marshal.AllocHGlobal(1024);
      try
      {
#pragma warning disable 219
        uint returned;
        if (!UnsafeNativeMethods.DeviceIoControl(
                fileStream.SafeFileHandle.DangerousGetHandle(),
                IOCTL_FX2_GET_PIPE_INFO,
                IntPtr.Zero,
                0,
                returnBuffer,
                1024,
                out returned,
                IntPtr.Zero))
        {
          int errorCode = Marshal.GetLastWin32Error();
          throw new WindowsCommunicationException(CyveZo.Ratatosk.Communication.SpeedLinkDriver.Properties.Resources.SpeedLinkGetPipeInformationFail, errorCode);
        }
#pragma warning restore 219

        uint numberOfPipes;
        // More than 96 returned bytes selects the form with two interface handles, which places
        // NumberOfPipes one pointer further in.
        if (returned > 96)
        {
          numberOfPipes = ((UsbDInterfaceInformation2)Marshal.PtrToStructure(returnBuffer, typeof(UsbDInterfaceInformation2))).NumberOfPipes;
        }
        else
        {
          numberOfPipes = ((UsbDInterfaceInformation)Marshal.PtrToStructure(returnBuffer, typeof(UsbDInterfaceInformation))).NumberOfPipes;
        }

        return numberOfPipes;
      }
      finally
      {
        Marshal.FreeHGlobal(returnBuffer);
      }
    }

    /// <summary>
    /// Parses the embedded firmware resource as Intel HEX records of the form ':LLAAAATT', then
    /// data, then a checksum. Each data record is written to device RAM as soon as it passes its
    /// checks. A bad record later in the file therefore throws after earlier records were already
    /// written. Any line after the end record is rejected.
    /// </summary>
    private void ParseAndDownloadFirmware()
    {
      var reader = new StringReader(CyveZo.Ratatosk.Communication.SpeedLinkDriver.Properties.Resources.SpeedLinkFirmware);

      string row;
      int lineNo = 1;
      bool hasEnded = false;
      while ((row = reader.ReadLine()) != null)
      {
        if (hasEnded)
        {
          ThrowBadBadDataException(lineNo);
        }

        if (!row.StartsWith(":", StringComparison.Ordinal))
        {
          ThrowBadBadDataException(lineNo);
        }

        // command + length
        if (row.Length < 1 + 2 + 4 + 2 + 2)
        {
          ThrowBadBadDataException(lineNo);
        }

        int length;
        // Example record ':0300000002000BF0' has length 3, address 0x0000, type 0, data 02 00 0B
        // and checksum F0. Its 17 characters equal 11 + 2 * 3, which the next check requires.
        if (!int.TryParse(row.Substring(1, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out length))
        {
          ThrowBadBadDataException(lineNo);
        }

        // command + data + checksum
        if (row.Length != 11 + (2 * length))
        {
          ThrowBadBadDataException(lineNo);
        }

        int address;
        if (!int.TryParse(row.Substring(3, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out address))
        {
          ThrowBadBadDataException(lineNo);
        }

        int type;
        if (!int.TryParse(row.Substring(7, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out type))
        {
          ThrowBadBadDataException(lineNo);
        }

        // Convert to data by 2 chr == 1 byte.
        byte[] data = new byte[length];
#pragma warning disable 612
        // The checksum covers the length byte, both address bytes, the type and every data byte,
        // kept modulo 256. For the example record: 3 + 0 + 0 + 0 + 2 + 0 + 0x0B = 0x10, and -0x10
        // & 0xFF = 0xF0, which matches.
        int checksum = (length + (address & 0xFF) + (address >> 8) + type) & 0xFF;
#pragma warning restore 612
        for (int i = 0; i < length; i++)
        {
          int dataField;
          if (!int.TryParse(row.Substring(9 + (2 * i), 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out dataField))
          {
            ThrowBadBadDataException(lineNo);
          }

          data[i] = (byte)dataField;
          checksum = (checksum + dataField) & 0xFF;
        }

        // Two complement checksum.
        checksum = -checksum & 0xFF;

        int dataChecksum;
        if (!int.TryParse(row.Substring(9 + (2 * length), 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out dataChecksum))
        {
          ThrowBadBadDataException(lineNo);
        }

        if (checksum != dataChecksum)
        {
          ThrowBadBadDataException(lineNo);
        }

        // Type 0 is a data record and type 1 marks the end; every other record type is rejected.
        // Data must end below address 0x2000, so a 16-byte record at 0x1FF0 reaches 0x2000 and
        // throws.
        if (type == 0)
        {
          // Download firmware
          if ((address + data.Length) >= 0x2000)
          {
            ThrowBadBadDataException(lineNo);
          }

          this.DownloadToRam(address, data);
        }
        else if (type == 1)
        {
          hasEnded = true;
        }
        else
        {
          ThrowBadBadDataException(lineNo);
        }
      }
    }

    /// <summary>
    /// Reads exactly count bytes from one bulk input pipe into array at offset. A short read throws
    /// instead of returning partial data.
    /// </summary>
    private void ReceiveBulkData(uint pipeNumber, byte[] array, int offset, int count)
    {
      var bulkTransferControl = new BulkTransferControl { pipeNumber = pipeNumber };

      IntPtr bulkTransferControlPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BulkTransferControl)));
      IntPtr returnBuffer = Marshal.AllocHGlobal(count);

      try
      {
        Marshal.StructureToPtr(bulkTransferControl, bulkTransferControlPtr, false);

        uint returned;
        if (!UnsafeNativeMethods.DeviceIoControl(
                fileStream.SafeFileHandle.DangerousGetHandle(),
                IOCTL_FX2_BULK_READ,
                bulkTransferControlPtr,
                (uint)Marshal.SizeOf(typeof(BulkTransferControl)),
                returnBuffer,
                (uint)count,
                out returned,
                IntPtr.Zero))
        {
          int errorCode = Marshal.GetLastWin32Error();
          throw new WindowsCommunicationException(CyveZo.Ratatosk.Communication.SpeedLinkDriver.Properties.Resources.SpeedLinkReceiveBulkFail, errorCode);
        }

        if (returned != count)
        {
          throw new CommunicationException(CyveZo.Ratatosk.Communication.SpeedLinkDriver.Properties.Resources.SpeedLinkReceiveBulkFail);
        }

        Marshal.Copy(returnBuffer, array, offset, count);
      }
      finally
      {
        Marshal.FreeHGlobal(returnBuffer);
        Marshal.FreeHGlobal(bulkTransferControlPtr);
      }
    }

    /// <summary>
    /// Passes the pipe number as a 4-byte value. ReceiveCore and SendNBytes reset a pipe just
    /// before they use it.
    /// </summary>
    private void ResetPipe(uint pipe)
    {
      IntPtr pipeNumberPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(uint)));

      try
      {
        Marshal.StructureToPtr(pipe, pipeNumberPtr, false);

        uint returned;
        if (!UnsafeNativeMethods.DeviceIoControl(
                fileStream.SafeFileHandle.DangerousGetHandle(),
                IOCTL_FX2_RESETPIPE,
                pipeNumberPtr,
                (uint)Marshal.SizeOf(typeof(uint)),
                IntPtr.Zero,
                0,
                out returned,
                IntPtr.Zero))
        {
          int errorCode = Marshal.GetLastWin32Error();
          throw new WindowsCommunicationException(CyveZo.Ratatosk.Communication.SpeedLinkDriver.Properties.Resources.SpeedLinkResetPipeFail, errorCode);
        }
      }
      finally
      {
        Marshal.FreeHGlobal(pipeNumberPtr);
      }
    }

    /// <summary>
    /// Packs all three bytes into one request. value holds the first byte high and the address low;
    /// index holds the third byte high and the second low. Example bytes 0x10, 0x20, 0x30 to
    /// address 0x48: value 0x1048, index 0x3020.
    /// </summary>
    private void Send3Bytes(Side side, int address, byte[] array, int offset)
    {
      var vendorDeviceRequest = new VendorDeviceRequestControl
        {
          request = (byte)(CMD_SEND3BYTESRIGHT + side),
          value = (ushort)((array[offset] << 8) | address),
          index = (ushort)((array[offset + 2] << 8) | array[offset + 1])
        };

      this.SendVendorDeviceRequestWithAcknowledge(vendorDeviceRequest, CyveZo.Ratatosk.Communication.SpeedLinkDriver.Properties.Resources.SpeedLinkSendFail);
    }

    /// <summary>
    /// Writes exactly count bytes from array at offset to one bulk output pipe; if the driver
    /// reports fewer bytes written, it throws.
    /// </summary>
    private void SendBulkData(uint pipeNumber, byte[] array, int offset, int count)
    {
      var bulkTransferControl = new BulkTransferControl { pipeNumber = pipeNumber };

      IntPtr bulkTransferControlPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BulkTransferControl)));
      IntPtr arrayPtr = Marshal.AllocHGlobal(count);

      try
      {
        Marshal.StructureToPtr(bulkTransferControl, bulkTransferControlPtr, false);
        Marshal.Copy(array, offset, arrayPtr, count);

        uint returned;
        if (!UnsafeNativeMethods.DeviceIoControl(
                fileStream.SafeFileHandle.DangerousGetHandle(),
                IOCTL_FX2_BULK_WRITE,
                bulkTransferControlPtr,
                (uint)Marshal.SizeOf(typeof(BulkTransferControl)),
                arrayPtr,
                (uint)count,
                out returned,
                IntPtr.Zero))
        {
          int errorCode = Marshal.GetLastWin32Error();
          throw new WindowsCommunicationException(CyveZo.Ratatosk.Communication.SpeedLinkDriver.Properties.Resources.SpeedLinkSendBulkFail, errorCode);
        }

        if (returned != count)
        {
          throw new CommunicationException(CyveZo.Ratatosk.Communication.SpeedLinkDriver.Properties.Resources.SpeedLinkSendBulkFail);
        }
      }
      finally
      {
        Marshal.FreeHGlobal(bulkTransferControlPtr);
        Marshal.FreeHGlobal(arrayPtr);
      }
    }

    /// <summary>
    /// Bulk data goes out first, and the vendor request that carries the counts comes last. Example
    /// count = 129: 64 bytes on LowOutputPipeNumber, 64 on HighOutputPipeNumber, and the last byte
    /// in value, with index (64 &lt;&lt; 8) + 64 + 1 = 0x4041. For count = 10 only one 10-byte bulk
    /// write is made and index is 10.
    /// </summary>
    private void SendNBytes(Side side, int address, byte[] array, int offset, int count)
    {
#pragma warning disable 219
      this.SynchronizeBuffers();

      int bytesOnControl = count;
      int bytesOnHighPipe = 0;
      int bytesOnLowPipe = 0;
      byte lastByte = 0;

      // The first stage is capped at 64 bytes and the excess is moved to the second stage; the
      // first output pipe is reset before use.
      if (bytesOnControl > MaxBulkSendReceiveBytes)
      {
        bytesOnControl = MaxBulkSendReceiveBytes;

        bytesOnHighPipe = count - bytesOnControl;
        this.ResetPipe(LowOutputPipeNumber);
      }

      // When the second stage would exceed 64 bytes, the final byte of the range travels in the
      // vendor request instead of a third bulk write.
      if (bytesOnHighPipe > MaxBulkSendReceiveBytes)
      {
        bytesOnHighPipe = MaxBulkSendReceiveBytes;
        bytesOnLowPipe = 1;
        lastByte = array[offset + count - 1];

        this.ResetPipe(HighOutputPipeNumber);
      }

      this.SendBulkData(LowOutputPipeNumber, array, offset, bytesOnControl);

      if (bytesOnHighPipe > 0)
      {
        this.SendBulkData(HighOutputPipeNumber, array, offset + bytesOnControl, bytesOnHighPipe);
      }

      var vendorDeviceRequest = new VendorDeviceRequestControl
      {
        request = (byte)(CMD_WRITENBYTESRIGHT + side),
        value = (ushort)((lastByte << 8) + address),
        index = (ushort)((bytesOnHighPipe << 8) + bytesOnControl + bytesOnLowPipe)
      };

      this.SendVendorDeviceRequestWithAcknowledge(vendorDeviceRequest, CyveZo.Ratatosk.Communication.SpeedLinkDriver.Properties.Resources.SpeedLinkSendBulkFail);
#pragma warning restore 219
    }

    /// <summary>
    /// Shared path for commands whose reply is only a status byte, which must equal Acknowledge. An
    /// IOCTL failure throws WindowsCommunicationException with the Win32 error. A wrong status byte
    /// throws CommunicationException with the same message.
    /// </summary>
    private void SendVendorDeviceRequestWithAcknowledge(VendorDeviceRequestControl request, string exceptionMessage)
    {
      var controlBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(VendorDeviceRequestControl)));
      var returnBuffer = Marshal.AllocHGlobal(1);
      try
      { 
        Marshal.StructureToPtr(request, controlBuffer, false);

        uint returned;
        if (!UnsafeNativeMethods.DeviceIoControl(
              this.fileStream.SafeFileHandle.DangerousGetHandle(),
              IOCTL_FX2_VENDOR_DEVICE_REQUEST_IN,
              controlBuffer,
              (uint)Marshal.SizeOf(typeof(VendorDeviceRequestControl)),
              returnBuffer,
              1,
              out returned,
              IntPtr.Zero))
        {
          var errorCode = Marshal.GetLastWin32Error();
          throw new WindowsCommunicationException(exceptionMessage, errorCode);
        }

        if (Marshal.ReadByte(returnBuffer) != Acknowledge)
        {
          throw new CommunicationException(exceptionMessage);
        }
      }
      finally
      {
        Marshal.FreeHGlobal(controlBuffer);
        Marshal.FreeHGlobal(returnBuffer);
      }
    }

    /// <summary>
    /// Sends one byte: 1 allows and 0 forbids more than one open of the device. Open always passes
    /// true.
    /// </summary>
    private void SetMultipleOpen(bool allowMultipleOpen)
    {
      IntPtr allowedOpens = Marshal.AllocHGlobal(1);
      try
      {
        Marshal.WriteByte(allowedOpens, (byte)(allowMultipleOpen ? 1 : 0));

        uint returned;
        if (!UnsafeNativeMethods.DeviceIoControl(
                fileStream.SafeFileHandle.DangerousGetHandle(),
                IOCTL_MINICOM_SET_MULTIPLE_OPEN,
                allowedOpens,
                1,
                IntPtr.Zero,
                0,
                out returned,
                IntPtr.Zero))
        {
          int errorCode = Marshal.GetLastWin32Error();
          throw new WindowsCommunicationException(CyveZo.Ratatosk.Communication.SpeedLinkDriver.Properties.Resources.SpeedLinkSetMultipleOpenFail, errorCode);
        }
      }
      finally
      {
        Marshal.FreeHGlobal(allowedOpens);
      }
    }

    /// <summary>
    /// Sends the timeout as a 4-byte unsigned value; Open sets 7000 ms.
    /// </summary>
    private void SetTimeout(uint milliseconds)
    {
      IntPtr timeoutPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(uint)));
      try
      {
        Marshal.StructureToPtr(milliseconds, timeoutPtr, false);

        uint returned;
        if (!UnsafeNativeMethods.DeviceIoControl(
                fileStream.SafeFileHandle.DangerousGetHandle(),
                IOCTL_MINICOM_SET_TIMEOUT,
                timeoutPtr,
                (uint)Marshal.SizeOf(typeof(uint)),
                IntPtr.Zero,
                0,
                out returned,
                IntPtr.Zero))
        {
          int errorCode = Marshal.GetLastWin32Error();
          throw new WindowsCommunicationException(CyveZo.Ratatosk.Communication.SpeedLinkDriver.Properties.Resources.SpeedLinkSetTimeoutFail, errorCode);
        }
      }
      finally
      {
        Marshal.FreeHGlobal(timeoutPtr);
      }
    }

    /// <summary>
    /// Handshake showing the device is responding in step. Two random bytes go out in value, rndA
    /// low and rndB high. The reply, up to 64 bytes, must contain rndA immediately followed by rndB
    /// somewhere. Runs before multi-stage transfers and as the probe in WaitForDevice.
    /// </summary>
    private void SynchronizeBuffers()
    {
      var random = new Random();
      var rndA = (byte)random.Next();
      var rndB = (byte)random.Next();

      var vendorRequest = new VendorDeviceRequestControl
      {
        request = CMD_SYNCHRONIZE,
        value = (ushort)((rndB << 8) + rndA)
      };

      var vendorRequestPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(VendorRequestIn)));
      var outData = Marshal.AllocHGlobal(MaxBulkSendReceiveBytes);

      try
      {
        Marshal.StructureToPtr(vendorRequest, vendorRequestPtr, false);

        uint outcount;

        if (!UnsafeNativeMethods.DeviceIoControl(
                fileStream.SafeFileHandle.DangerousGetHandle(),
                IOCTL_FX2_VENDOR_DEVICE_REQUEST_IN,
                vendorRequestPtr,
                (uint)Marshal.SizeOf(typeof(VendorDeviceRequestControl)),
                outData,
                MaxBulkSendReceiveBytes,
                out outcount,
                IntPtr.Zero))
        {
          var errorCode = Marshal.GetLastWin32Error();
          throw new WindowsCommunicationException(CyveZo.Ratatosk.Communication.SpeedLinkDriver.Properties.Resources.SpeedLinkSynchronizeFail, errorCode);
        }

        // Exactly outcount bytes are examined. An empty or one-byte reply skips the loop and
        // throws.
        var returnedData = new byte[(int)outcount];
        Marshal.Copy(outData, returnedData, 0, returnedData.Length);

        // Verify data is received correctly
        for (var i = 0; i < returnedData.Length - 1; i++)
        {
          if (returnedData[i] == rndA && returnedData[i + 1] == rndB)
          {
            // Communcation was sucessfully set to proper state. 
            return;
          }
        }

        throw new CommunicationException(CyveZo.Ratatosk.Communication.SpeedLinkDriver.Properties.Resources.SpeedLinkSynchronizeFail);
      }
      finally
      {
        Marshal.FreeHGlobal(vendorRequestPtr);
        Marshal.FreeHGlobal(outData);
      }
    }

    /// <summary>
    /// Always throws. The message names the firmware resource and the given lineNo value.
    /// </summary>
    private static void ThrowBadBadDataException(int lineNo)
    {
      throw new BadDataException(Resources.BadIntelHexFormat, string.Format(CultureInfo.CurrentCulture, Resources.InNameAtLineNo, CyveZo.Ratatosk.Communication.SpeedLinkDriver.Properties.Resources.SpeedlinkFirmwareResource, lineNo));
    }

    /// <summary>
    /// I2C addresses are 7 bits wide, so only 0 to 127 are accepted.
    /// </summary>
    private static void ValidateAddress(byte address)
    {
      if (address > 127)
      {
        throw new ArgumentOutOfRangeException("address", address, string.Format(CultureInfo.CurrentCulture, Resources.InvalidAddress, 127));
      }
    }

    /// <summary>
    /// A null stream means Open has not succeeded yet or Close has been called since.
    /// </summary>
    private void ValidateOpen()
    {
      if (this.fileStream == null)
      {
        throw new CommunicationDeviceNotOpenException(string.Format(CultureInfo.CurrentCulture, Resources.CommunicationDeviceClosed, this.Name));
      }
    }
  }
}
