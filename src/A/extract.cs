/*
 * Gathers small shared building blocks. They include static helpers that cast objects or measure
 * arrays, and enums for states, codes, flags and algorithm identifiers. Interfaces describe async
 * tasks, streams, packets and entry stores. Many classes each hold one static field of a given
 * type, as process-wide state that starts null and lives until overwritten, with no locking shown.
 * The task types form one chain: IAsyncTask extends IAsyncResult and IAsyncTaskEvents,
 * ITransferTask extends IAsyncTask, and the progress and completion delegates carry
 * IProgressEventArgs or ICompletedEventArgs.
 */
namespace A {
    internal sealed class ProcessArrayLengthHelper
    {
      /// <summary>
      /// Array.Length is never negative, so widening it to nuint keeps the value exactly. A null
      /// array throws NullReferenceException rather than returning zero.
      /// </summary>
      internal static nuint GetLength(System.Diagnostics.Process[] processes)
      {
        return (nuint) processes.Length;
      }
    }
    internal sealed class HttpWebRequestCaster
    {
      /// <summary>
      /// Uses as, so an object of another type yields null instead of an exception, and callers
      /// must check the result. A null input also yields null.
      /// </summary>
      internal static System.Net.HttpWebRequest Cast(object value)
      {
        return value as System.Net.HttpWebRequest;
      }
    }
    internal sealed class DisposableCaster
    {
      /// <summary>
      /// Same null-on-mismatch behavior: a string argument returns null, while any Stream, which
      /// implements IDisposable, comes back as the same reference.
      /// </summary>
      internal static System.IDisposable Cast(object value)
      {
        return value as System.IDisposable;
      }
    }
    internal sealed class NativeIntConverter
    {
      /// <summary>
      /// Narrows a pointer-sized integer to 32 bits by way of IntPtr. A value that fits in int,
      /// such as 4096, comes back unchanged.
      /// </summary>
      internal static int ToInt32(nint value)
      {
        return (int) (System.IntPtr) value;
      }
    }
    internal sealed class DateTimeComparer
    {
      /// <summary>
      /// DateTime equality compares Ticks only. A UTC value and a local value with identical ticks
      /// are equal even though their Kind differs.
      /// </summary>
      internal static bool AreEqual(System.DateTime left, System.DateTime right)
      {
        return left == right;
      }
    }
    internal sealed class EventHandlerCaster
    {
      /// <summary>
      /// A direct cast, unlike the as-based casters. An object that is not an EventHandler throws
      /// InvalidCastException, while null passes through as a null handler.
      /// </summary>
      internal static System.EventHandler Cast(object value)
      {
        return (System.EventHandler) value;
      }
    }
    internal sealed class ByteArrayLengthHelper
    {
      /// <summary>
      /// Same widening as the process-array helper: a 3-byte array gives 3, an empty one gives 0,
      /// and a null one throws.
      /// </summary>
      internal static nuint GetLength(byte[] bytes)
      {
        return (nuint) bytes.Length;
      }
    }
    internal sealed class IntPtrComparer
    {
      /// <summary>
      /// nint and IntPtr share one representation, so this is a plain value comparison; IntPtr.Zero
      /// equals 0.
      /// </summary>
      internal static bool AreEqual(System.IntPtr left, nint right)
      {
        return left == right;
      }
    }
    internal sealed class ByteArrayCaster
    {
      /// <summary>
      /// Throws InvalidCastException for objects that are not byte arrays; null returns null.
      /// </summary>
      internal static byte[] Cast(object value)
      {
        return (byte[]) value;
      }
    }
    internal sealed class ThreadExceptionHandlerCaster
    {
      /// <summary>
      /// Direct cast: a mismatched delegate type throws rather than yielding null.
      /// </summary>
      internal static System.Threading.ThreadExceptionEventHandler Cast(object value)
      {
        return (System.Threading.ThreadExceptionEventHandler) value;
      }
    }
    /// <summary>
    /// None is 0, so a default-initialized ContentEncoding field reads as None.
    /// </summary>
    public enum ContentEncoding
    {
      None,
      Base64,
      AES,
    }
    internal sealed class ConnectionPointSlot
    {
      /// <summary>
      /// Every reader and writer shares this one static reference, which stays null until assigned.
      /// </summary>
      internal static System.Runtime.InteropServices.ComTypes.IConnectionPoint Value;
    }
    public enum TransformDirection
    {
      Forward,
      Reverse,
    }
    internal sealed class ObjectSlot
    {
      internal static object Value;
    }
    /// <summary>
    /// Open and Create each have an overload taking a bool, and all four return an OGL. NameMapper
    /// has a setter, so the mapper an implementation holds can be replaced after construction.
    /// </summary>
    public interface IEntryStore
    {
      OGL Open(string path);
      OGL Open(string path, bool flag);
      OGL Create(string path);
      OGL Create(string path, bool flag);
      INameMapper NameMapper { get; set; }
    }
    public delegate void EILEventHandler(object sender, EIL e);
    internal sealed class TaskListSlot
    {
      /// <summary>
      /// List&lt;T&gt; is not thread-safe, so code sharing this single static list across threads
      /// needs its own coordination.
      /// </summary>
      internal static System.Collections.Generic.List<IAsyncTask> Value;
    }
    internal sealed class CryptoStreamSlot
    {
      internal static System.Security.Cryptography.CryptoStream Value;
    }
    public delegate void CKLEventHandler(object sender, CKL e);
    internal sealed class WaitHandleSlot
    {
      internal static System.Threading.WaitHandle Value;
    }
    public delegate void AKLEventHandler(object sender, AKL e);
    internal sealed class XglSlot
    {
      internal static XGL Value;
    }
    internal sealed class DirectoryInfoSlot
    {
      internal static System.IO.DirectoryInfo Value;
    }
    internal sealed class OglArraySlot
    {
      internal static OGL[] Value;
    }
    /// <summary>
    /// COM-visible, so the declaration order fixes the integers COM clients see: Low 0, Normal 1,
    /// High 2.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum TaskPriority
    {
      Low,
      Normal,
      High,
    }
    public delegate void BKLEventHandler(object sender, BKL e);
    internal sealed class FileInfoSlot
    {
      internal static System.IO.FileInfo Value;
    }
    internal sealed class UklSlot
    {
      internal static UKL Value;
    }
    /// <summary>
    /// Same signature as AKLEventHandler, but delegate types are distinct, so a handler of one type
    /// cannot be assigned to the other without wrapping; the two DKL delegates work the same way.
    /// </summary>
    public delegate void AKLSecondaryEventHandler(object sender, AKL e);
    internal sealed class TaskArraySlot
    {
      internal static IAsyncTask[] Value;
    }
    internal sealed class StreamTransformSlot
    {
      internal static IStreamTransform Value;
    }
    public delegate void JHLEventHandler(object sender, JHL e);
    public delegate void DKLEventHandler(object sender, DKL e);
    internal sealed class CryptoTransformSlot
    {
      internal static System.Security.Cryptography.ICryptoTransform Value;
    }
    public delegate void DKLSecondaryEventHandler(object sender, DKL e);
    internal sealed class ByteArraySlot
    {
      internal static byte[] Value;
    }
  
    /// <summary>
    /// Unknown is 0 and Kind1 to Kind14 take 1 to 14 in order, so inserting a member shifts every
    /// later value.
    /// </summary>
    public enum ItemKind
    {
      Unknown,
      Kind1,
      Kind2,
      Kind3,
      Kind4,
      Kind5,
      Kind6,
      Kind7,
      Kind8,
      Kind9,
      Kind10,
      Kind11,
      Kind12,
      Kind13,
      Kind14,
    }
    /// <summary>
    /// Values rise with severity, Debug 0 to Error 3, so a numeric comparison such as level &gt;=
    /// LogLevel.Warning selects Warning and Error.
    /// </summary>
    public enum LogLevel
    {
      Debug,
      Info,
      Warning,
      Error,
    }
    /// <summary>
    /// Both methods take a native handle and an int code and return an int; In marks each argument
    /// as passed into the call only.
    /// </summary>
    public interface INativeCallback
    {
      int Begin([System.Runtime.InteropServices.In] nint handle, [System.Runtime.InteropServices.In] int code);
      int End([System.Runtime.InteropServices.In] nint handle, [System.Runtime.InteropServices.In] int code);
    }
    internal sealed class TaskSlot
    {
      internal static IAsyncTask Value;
    }
    internal sealed class ArrayListSlot
    {
      internal static System.Collections.ArrayList Value;
    }
    /// <summary>
    /// Success is 0 and Code1 to Code19 are 1 to 19. Unknown is pinned at 99, so values 20 to 98
    /// have no name and print as plain numbers.
    /// </summary>
    public enum ResultCode
    {
      Success,
      Code1,
      Code2,
      Code3,
      Code4,
      Code5,
      Code6,
      Code7,
      Code8,
      Code9,
      Code10,
      Code11,
      Code12,
      Code13,
      Code14,
      Code15,
      Code16,
      Code17,
      Code18,
      Code19,
      Unknown = 99,
    }
    /// <summary>
    /// Unknown is 0, so a default value reads as Unknown rather than Disconnected.
    /// </summary>
    public enum ConnectionState
    {
      Unknown,
      Connecting,
      Connected,
      Disconnecting,
      Disconnected,
    }
    internal sealed class StringSlot
    {
      internal static string Value;
    }
    internal sealed class Int16ArraySlot
    {
      internal static short[] Value;
    }
    /// <summary>
    /// Dual interface with a fixed GUID. ComEventInterface pairs it with the source interface
    /// IAsyncTaskHandlers and the provider type BIL. ComVisible(false) hides it from COM even
    /// though IAsyncTask, which extends it, is visible.
    /// </summary>
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.ComEventInterface(typeof (Syromex.AppFramework.Tasks.IAsyncTaskHandlers), typeof (BIL))]
    [System.Runtime.InteropServices.ComVisible(false)]
    [System.Runtime.InteropServices.Guid("07112A3F-35FD-43CD-838C-8EF617AF78FC")]
    public interface IAsyncTaskEvents
    {
      event ProgressChangedHandler ProgressChanged;
      event CompletedHandler Completed;
      event System.EventHandler Canceling;
      event System.EventHandler StateChanged;
    }
    internal sealed class ExceptionSlot
    {
      internal static System.Exception Value;
    }
    internal sealed class OglSlot
    {
      internal static OGL Value;
    }
    /// <summary>
    /// Extending IAsyncResult lets a task be passed wherever that interface is expected. The fixed
    /// GUID and the member order define the dual interface's COM identity and layout, so changing
    /// either breaks COM clients already bound to it.
    /// </summary>
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.Guid("94D4A8CF-B806-4FBD-89F6-DADCC1D92D4C")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IAsyncTask : System.IAsyncResult, IAsyncTaskEvents
    {
      AsyncTaskStatus Status { get; }
      bool IsCanceled { get; }
      bool IsFaulted { get; }
      object Result { get; }
      int Progress { get; }
      string Name { get; }
      System.Exception Error { get; }
      void Cancel();
      bool Wait();
      bool Wait(int millisecondsTimeout);
      TaskOutcome Outcome { get; }
      ICompletedEventArgs GetCompletedArgs();
    }
    /// <summary>
    /// Structs default to sequential layout, so field order sets the memory offsets. Pointer1 to
    /// Pointer3 are pointer-sized, so the struct's size differs between 32-bit and 64-bit
    /// processes.
    /// </summary>
    public struct NativeHeader
    {
      public short Type;
      public short SubType;
      public int Size;
      public nint Pointer1;
      public nint Pointer2;
      public nint Pointer3;
      public int Value1;
      public int Value2;
      public int Value3;
      public short Reserved1;
      public short Reserved2;
    }
    public interface IByteWriter
    {
      long Length { get; }
      void Flush();
      void Write(int value);
      void Write(byte[] buffer);
      void Write(byte[] buffer, int offset, int count);
    }
    /// <summary>
    /// ReadWrite is 3, numerically Read (1) or Write (2), though the enum is not marked Flags.
    /// </summary>
    public enum AccessMode
    {
      None,
      Read,
      Write,
      ReadWrite,
    }
    
    public interface IStreamSource
    {
      System.IO.Stream OpenStream();
    }
    /// <summary>
    /// Adds transfer figures on top of IAsyncTask; the fixed GUID keeps its COM identity stable.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.Guid("5E676E08-F5B0-4C6A-96CA-14C547F7AF49")]
    public interface ITransferTask : IAsyncTask
    {
      string Source { get; }
      string Destination { get; }
      long TotalBytes { get; }
      long TransferredBytes { get; }
      int Speed { get; }
      System.DateTime StartTime { get; }
      System.TimeSpan Elapsed { get; }
      System.TimeSpan Remaining { get; }
  
    }
    /// <summary>
    /// Each option is its own bit. Option5WithOption1 is 16 | 1 = 17, and All is 1 + 2 + 4 + 8 + 16
    /// = 31, so masking with All keeps only named bits.
    /// </summary>
    [System.Flags]
    public enum OptionFlags
    {
      None = 0,
      Option1 = 1,
      Option2 = 2,
      Option3 = 4,
      Option4 = 8,
      Option5 = 16,
      Option5WithOption1 = 17,
      All = 31,
    }
    /// <summary>
    /// IEntryStore.NameMapper holds an instance; Map and Unmap form a pair of string translations.
    /// </summary>
    public interface INameMapper
    {
      string Map(string name);
      string Unmap(string name);
    }
    public interface IEntryStreamFactory
    {
      System.IO.Stream Open(OGL entry, string name);
    }
    internal sealed class HttpWebRequestSlot
    {
      internal static System.Net.HttpWebRequest Value;
    }
    /// <summary>
    /// Created is 0, so a default-initialized status reads as Created.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum AsyncTaskStatus
    {
      Created,
      Running,
      Completed,
      Canceled,
      Faulted,
    }
    public interface ICountable
    {
      int Count { get; }
    }
    internal sealed class ZhlSlot
    {
      internal static ZHL Value;
    }
    /// <summary>
    /// ICancelEventArgs.Cancel has a setter, so a handler can change it on the argument it
    /// receives.
    /// </summary>
    public delegate void CancelingHandler(object sender, ICancelEventArgs e);
    internal sealed class VflSlot
    {
      internal static VFL Value;
    }
  
    /// <summary>
    /// Type is a short, matching the type argument IPacketFactory.Create takes. Load reads from a
    /// slice given as buffer, offset and count.
    /// </summary>
    public interface IPacket
    {
      short Type { get; }
      void Load(byte[] buffer, int offset, int count);
      byte[] ToArray();
    }
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.Guid("F0E19E7E-F1A4-4FF7-AE31-99E1D0D4A0DF")]
    public interface ICancelEventArgs
    {
      bool Cancel { get; set; }
  
    }
    public interface ITaskContainer
    {
      IAsyncTask[] Tasks { get; }
    }
    /// <summary>
    /// Offers both opening a stream and wrapping an existing one, for input and output, plus a
    /// Direction and a Close.
    /// </summary>
    public interface IStreamTransform
    {
      TransformDirection Direction { get; }
      System.IO.Stream OpenInput();
      System.IO.Stream OpenOutput();
      System.IO.Stream WrapInput(System.IO.Stream stream);
      System.IO.Stream WrapOutput(System.IO.Stream stream);
      void Close();
    }
    internal sealed class ComStreamSlot
    {
      internal static System.Runtime.InteropServices.ComTypes.IStream Value;
    }
   
    
    
   
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void ProgressChangedHandler(object sender, IProgressEventArgs e);
    public enum TriState
    {
      Off,
      On,
      Auto,
    }
    internal sealed class PilSlot
    {
      internal static PIL Value;
    }
    internal sealed class HttpWebResponseSlot
    {
      internal static System.Net.HttpWebResponse Value;
    }
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.Guid("114F9434-E2F2-4065-9E3E-E8EEF20C6F1E")]
    public interface IProgressEventArgs
    {
      int ProgressPercentage { get; }
      object UserState { get; }
  
    }
    /// <summary>
    /// Field order follows the IUnknown method order, QueryInterface then AddRef then Release.
    /// Reordering the fields would pair each delegate with the wrong slot.
    /// </summary>
    internal struct UnknownVtable
    {
      public UnknownVtable.QueryInterfaceHandler QueryInterface;
      public UnknownVtable.RefCountHandler AddRef;
      public UnknownVtable.RefCountHandler Release;
  
      /// <summary>
      /// LPStruct marshals the Guid as a pointer to a 16-byte GUID, the shape QueryInterface
      /// expects for its interface id; the out parameter receives the interface pointer.
      /// </summary>
      public delegate int QueryInterfaceHandler(nint instance, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStruct)] System.Guid interfaceId, out nint result);
      /// <summary>
      /// AddRef and Release share this shape: they take the instance pointer and return an int.
      /// </summary>
      public delegate int RefCountHandler(nint instance);
    }
    /// <summary>
    /// Named values equal their numbers, such as Version9 = 9; an int with no member, such as 10,
    /// still converts and prints as a number.
    /// </summary>
    public enum PlatformVersion
    {
      None = 0,
      Version8 = 8,
      Version9 = 9,
      Version11 = 11,
      Other = 99,
    }
    internal sealed class WebRequestSlot
    {
      internal static System.Net.WebRequest Value;
    }
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void CompletedHandler(object sender, ICompletedEventArgs e);
    /// <summary>
    /// A COM object's memory begins with a pointer to its vtable, so this single field read from an
    /// object address yields that pointer.
    /// </summary>
    internal struct ComObjectHeader
    {
      public nint Vtable;
    }
    /// <summary>
    /// None and Default are 0 and 1. The named algorithms use the fixed identifiers shown in hex,
    /// and Any is 0xFFFF, all sixteen low bits set.
    /// </summary>
    public enum CryptoAlgorithm
    {
      None = 0,
      Default = 1,
      Des = 26113, // 0x00006601
      Rc2 = 26114, // 0x00006602
      TripleDes = 26115, // 0x00006603
      TripleDes112 = 26121, // 0x00006609
      Aes128 = 26126, // 0x0000660E
      Aes192 = 26127, // 0x0000660F
      Aes256 = 26128, // 0x00006610
      Custom1 = 26370, // 0x00006702
      Custom2 = 26400, // 0x00006720
      Custom3 = 26401, // 0x00006721
      Rc4 = 26625, // 0x00006801
      Any = 65535, // 0x0000FFFF
    }
    public enum ByteOrder
    {
      LittleEndian,
      BigEndian,
    }
    internal sealed class XmlResolverSlot
    {
      internal static System.Xml.XmlResolver Value;
    }
    internal sealed class MemoryStreamSlot
    {
      internal static System.IO.MemoryStream Value;
    }
    internal sealed class WebResponseSlot
    {
      internal static System.Net.WebResponse Value;
    }
    [System.Runtime.InteropServices.Guid("BE8A0F24-245D-4EDC-8F69-0347D3E18AAA")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface ICompletedEventArgs
    {
      IAsyncTask Task { get; }
      object Result { get; }
      System.Exception Error { get; }
      string Message { get; }
      object UserState { get; }
  
    }
    /// <summary>
    /// Binary is 0, so a default value reads as Binary.
    /// </summary>
    public enum DataFormat
    {
      Binary,
      Text,
      Json,
    }
    /// <summary>
    /// Create receives a packet type and a buffer slice, the same slice shape IPacket.Load takes.
    /// </summary>
    internal interface IPacketFactory
    {
      IPacket Create(short type, byte[] buffer, int offset, int count);
    }
    /// <summary>
    /// No member is 0, so an empty set prints as 0. Feature2 is 6, bits 2 and 4 together, so
    /// HasFlag(Feature2) is true only when both bits are set, and neither bit has a name of its
    /// own.
    /// </summary>
    [System.Flags]
    public enum FeatureFlags
    {
      Feature1 = 1,
      Feature2 = 6,
      Feature3 = 8,
      Feature4 = 16, // 0x00000010
      Feature5 = 32, // 0x00000020
      Feature6 = 64, // 0x00000040
      Feature7 = 128, // 0x00000080
      Feature8 = 256, // 0x00000100
      Feature9 = 512, // 0x00000200
      Feature10 = 1024, // 0x00000400
      Feature11 = 2048, // 0x00000800
      Feature12 = 4096, // 0x00001000
      Feature13 = 8192, // 0x00002000
      Feature14 = 16384, // 0x00004000
      Feature15 = 32768, // 0x00008000
    }
    public enum OperationType
    {
      None,
      Create,
      Read,
      Update,
      Delete,
      Move,
    }
    internal sealed class PacketSlot
    {
      internal static IPacket Value;
    }
    
  
    /// <summary>
    /// COM-visible: None 0, Succeeded 1, Failed 2, Canceled 3, TimedOut 4.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum TaskOutcome
    {
      None,
      Succeeded,
      Failed,
      Canceled,
      TimedOut,
    }
    /// <summary>
    /// Unlike the sender-and-args delegates, passes the YKL source and a plain message string.
    /// </summary>
    public delegate void YKLMessageHandler(YKL source, string message);
    internal sealed class ManualResetEventSlot
    {
      internal static System.Threading.ManualResetEvent Value;
    }
    
    internal sealed class StreamSlot
    {
      internal static System.IO.Stream Value;
    }
    /// <summary>
    /// COM-visible, so values follow declaration order, None 0 through Completed 7; inserting a
    /// member renumbers everything after it.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum TaskEventKind
    {
      None,
      Started,
      ProgressChanged,
      Paused,
      Resumed,
      Canceling,
      Canceled,
      Completed,
    }
    
  }
