/*
 * Wraps a native audio conversion object behind the handle in audioFilter_, which Initialize
 * creates and Release frees. The other public members each pass that handle to a matching entry
 * point in the nested AudioFilterLibrary. Filter hands a managed input buffer to the native side
 * and gets the result back through two unmanaged slots, then copies the converted bytes into a new
 * managed array. GetProperties reads a zero-terminated native string through
 * ImmutableStringMarshaler, which collects its bytes with toArrayList, and toString decodes them.
 * Initialize must succeed before the other calls have a handle to work on.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections;
using System.ComponentModel;

namespace JALBEVIO
{
	[EditorBrowsable(EditorBrowsableState.Never)] public class AudioFilter
	{
		/// <summary>
		/// Numbering starts at 1 because LSB is set explicitly and the rest follow in order, so MSB
		/// is 2 and SPEEX is 7. Initialize sends these numbers to the native side as plain ints, so
		/// reordering the members changes what it receives.
		/// </summary>
		public enum AUDIO_FORMAT
		{
			LSB = 1,
			MSB,
			muLaw,
			ALaw,
			FeatureFrame,
			FeatureXFrame,
			SPEEX
		}

		/// <summary>
		/// Returns false without touching the current handle if one is already held, so a filter
		/// must be released before it can be initialized again. A zero handle from the native side
		/// leaves the object uninitialized and yields false.
		/// </summary>
		public bool Initialize (AUDIO_FORMAT audioFormat, int samplesPerSec, int bitsPerSample, int channels,
			AUDIO_FORMAT outputAudioFormat, int outputSamplesPerSec, int outputBitsPerSample, int outputChannels, string type)
		{
			if (audioFilter_ != IntPtr.Zero)
				return false;
			audioFilter_ = AudioFilterLibrary.jalbevioAudioFilterInitialize ((int)audioFormat, samplesPerSec, bitsPerSample, channels,
				(int)outputAudioFormat, outputSamplesPerSec, outputBitsPerSample, outputChannels, type);
			if (audioFilter_ == IntPtr.Zero)
				return false;
			return true;
		}

		/// <summary>
		/// The handle is cleared only when the native release reports success. On failure it is
		/// kept, so Release can be retried and Initialize keeps refusing.
		/// </summary>
		public bool Release ()
		{
			if (audioFilter_ == IntPtr.Zero)
				return false;
			if (AudioFilterLibrary.jalbevioAudioFilterRelease (audioFilter_)) {
				audioFilter_ = IntPtr.Zero;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Resume, Suspend and IsActive pass the handle as it is, with no zero check here, and
		/// return whatever the native side reports.
		/// </summary>
		public bool Resume ()
		{
			return AudioFilterLibrary.jalbevioAudioFilterResume (audioFilter_);
		}

		public bool Suspend ()
		{
			return AudioFilterLibrary.jalbevioAudioFilterSuspend (audioFilter_);
		}

		public bool IsActive
		{
			get
			{
				return AudioFilterLibrary.jalbevioAudioFilterIsActive (audioFilter_);
			}
		}

		/// <summary>
		/// Returns null when the native call fails or reports zero bytes, so callers must handle
		/// null. The native side gets the addresses of two slots. It writes the address of its
		/// output buffer into the pointer-sized slot and that buffer's length into the int-sized
		/// one.
		/// </summary>
		public byte[] Filter (byte[] sourceData, int sourceDataByteCount)
		{
			IntPtr dataPtr = Marshal.AllocCoTaskMem (Marshal.SizeOf (typeof (IntPtr)));
			// The slots are read only when the native call reports success; a failed call may leave
			// them unwritten.
			IntPtr dataByteCountPtr = Marshal.AllocCoTaskMem (Marshal.SizeOf (typeof (int)));
			bool filtered = AudioFilterLibrary.jalbevioAudioFilterFilter (audioFilter_, sourceData, sourceDataByteCount, dataPtr, dataByteCountPtr);
			int[] dataByteCountArray = new int[1];
			Marshal.Copy (dataByteCountPtr, dataByteCountArray, 0, 1);
			byte[] data = null;
			// Example: a reported count of 320 allocates a 320-byte array. ReadIntPtr then fetches
			// the buffer address stored in the first slot, and 320 bytes are copied from there.
			if (filtered && dataByteCountArray[0] > 0)
			{
				data = new byte[dataByteCountArray[0]];
				Marshal.Copy (Marshal.ReadIntPtr (dataPtr), data, 0, dataByteCountArray[0]);
			}
			// Both slots are freed whether or not the native call succeeded.
			Marshal.FreeCoTaskMem (dataPtr);
			Marshal.FreeCoTaskMem (dataByteCountPtr);
			return data;
		}

		public int SetProperties (string properties)
		{
			return AudioFilterLibrary.jalbevioAudioFilterSetProperties (audioFilter_, properties);
		}

		/// <summary>
		/// The 1 passed to toString selects Shift_JIS decoding. A zero native pointer gives an
		/// empty list and so an empty string.
		/// </summary>
		public string GetProperties ()
		{
			return toString ((ArrayList)AudioFilterLibrary.jalbevioAudioFilterGetProperties (audioFilter_), 1);
		}

		/// <summary>
		/// These getters return raw ints rather than AUDIO_FORMAT values, so cast them before
		/// comparing with the enum.
		/// </summary>
		public int AudioFormat
		{
			get
			{
				return AudioFilterLibrary.jalbevioAudioFilterGetAudioFormat (audioFilter_);
			}
		}

		public int SamplesPerSec
		{
			get
			{
				return AudioFilterLibrary.jalbevioAudioFilterGetSamplesPerSec (audioFilter_);
			}
		}

		public int BitsPerSample
		{
			get
			{
				return AudioFilterLibrary.jalbevioAudioFilterGetBitsPerSample (audioFilter_);
			}
		}

		public int Channels
		{
			get
			{
				return AudioFilterLibrary.jalbevioAudioFilterGetChannels (audioFilter_);
			}
		}

		public int OutputAudioFormat
		{
			get
			{
				return AudioFilterLibrary.jalbevioAudioFilterGetOutputAudioFormat (audioFilter_);
			}
		}

		public int OutputSamplesPerSec
		{
			get
			{
				return AudioFilterLibrary.jalbevioAudioFilterGetOutputSamplesPerSec (audioFilter_);
			}
		}

		public int OutputBitsPerSample
		{
			get
			{
				return AudioFilterLibrary.jalbevioAudioFilterGetOutputBitsPerSample (audioFilter_);
			}
		}

		public int OutputChannels
		{
			get
			{
				return AudioFilterLibrary.jalbevioAudioFilterGetOutputChannels (audioFilter_);
			}
		}

		public bool IsOpus
		{
			get
			{
				return AudioFilterLibrary.jalbevioAudioFilterIsOpus (audioFilter_);
			}
		}

		/// <summary>
		/// 0 selects UTF-8 and any other value selects Shift_JIS. ToArray with typeof(byte) works
		/// because toArrayList stores each element as a boxed byte.
		/// </summary>
		string toString (ArrayList source, int textEncoding)
		{
			if (source == null)
				return "";
			if (textEncoding == 0)
				return System.Text.Encoding.UTF8.GetString ((byte[])source.ToArray (typeof (byte)));
			return System.Text.Encoding.GetEncoding ("shift_jis").GetString ((byte[])source.ToArray (typeof (byte)));
		}

		class ImmutableStringMarshaler : ICustomMarshaler
		{
			/// <summary>
			/// The runtime looks up this static method by name to get the marshaler. The cookie is
			/// ignored, and each call returns a new instance.
			/// </summary>
			internal static ICustomMarshaler GetInstance (string cookie)
			{
				return new ImmutableStringMarshaler ();
			}
			
			internal object MarshalNativeToManaged (IntPtr pNativeData)
			{
				return toArrayList (pNativeData);
			}

			/// <summary>
			/// Does nothing, so the marshaler never frees the native string.
			/// </summary>
			internal void CleanUpNativeData (IntPtr pNativeData)
			{
			}
		
			#region " ICustomMarshaler メンバ "

			/// <summary>
			/// Only native-to-managed conversion does real work, because the marshaler is applied
			/// only to a return value.
			/// </summary>
			object ICustomMarshaler.MarshalNativeToManaged(IntPtr pNativeData)
			{
				return this.MarshalNativeToManaged(pNativeData);
			}

			void ICustomMarshaler.CleanUpNativeData(IntPtr pNativeData)
			{
				this.CleanUpNativeData(pNativeData);
			}

			IntPtr ICustomMarshaler.MarshalManagedToNative(object ManagedObj)
			{
				return IntPtr.Zero;
			}

			void ICustomMarshaler.CleanUpManagedData(object ManagedObj)
			{
			}

			int ICustomMarshaler.GetNativeDataSize()
			{
				return -1;
			}
			#endregion
		}

		/// <summary>
		/// Reads bytes one at a time until the first zero byte, which is not stored, so the native
		/// string must be zero-terminated. Example: three nonzero bytes followed by a zero give a
		/// three-element list. A zero pointer gives an empty list rather than null.
		/// </summary>
		static ArrayList toArrayList (IntPtr source)
		{
			ArrayList data = new ArrayList ();
			if (source == IntPtr.Zero)
				return data;
			int index = 0;
			while (true)
			{
				byte d = Marshal.ReadByte (source, index++);
				if (d == 0)
					break;
				data.Add (d);
			}
			return data;
		}

		class AudioFilterLibrary
		{
			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = false, EntryPoint = "jalbevioAudioFilterInitialize")]
			public static extern IntPtr jalbevioAudioFilterInitialize
				(int audioFormat, int samplesPerSec, int bitsPerSample, int channels, 
				int outputAudioFormat, int outputSamplesPerSec, int outputBitsPerSample, int outputChannels, string type);

			/// <summary>
			/// Bool results are marshaled as one-byte values (I1), so the native functions must
			/// return a single-byte bool.
			/// </summary>
			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, SetLastError = false, EntryPoint = "jalbevioAudioFilterRelease")]
			[return: MarshalAs (UnmanagedType.I1)]
			public static extern bool jalbevioAudioFilterRelease (IntPtr audioFilter);

			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, SetLastError = false, EntryPoint = "jalbevioAudioFilterResume")]
			[return: MarshalAs (UnmanagedType.I1)]
			public static extern bool jalbevioAudioFilterResume (IntPtr audioFilter);

			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, SetLastError = false, EntryPoint = "jalbevioAudioFilterSuspend")]
			[return: MarshalAs (UnmanagedType.I1)]
			public static extern bool jalbevioAudioFilterSuspend (IntPtr audioFilter);

			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, SetLastError = false, EntryPoint = "jalbevioAudioFilterIsActive")]
			[return: MarshalAs (UnmanagedType.I1)]
			public static extern bool jalbevioAudioFilterIsActive (IntPtr audioFilter);

			/// <summary>
			/// filterData and filterDataByteCount are the two unmanaged slots that Filter allocates
			/// and reads back.
			/// </summary>
			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, SetLastError = false, EntryPoint = "jalbevioAudioFilterFilter")]
			[return: MarshalAs (UnmanagedType.I1)]
			public static extern bool jalbevioAudioFilterFilter (IntPtr audioFilter,
                [MarshalAs (UnmanagedType.LPArray)] byte[] sourceData, int sourceDataByteCount,
                IntPtr filterData, IntPtr filterDataByteCount);

			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = false, EntryPoint = "jalbevioAudioFilterSetProperties")]
			public static extern int jalbevioAudioFilterSetProperties (IntPtr audioFilter, string properties);

			/// <summary>
			/// The '+' separates outer and nested class names, so renaming either class or the
			/// namespace means updating this string.
			/// </summary>
			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = false, EntryPoint = "jalbevioAudioFilterGetProperties")]
			[return: MarshalAs (UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.AudioFilter+ImmutableStringMarshaler")]
			public static extern object jalbevioAudioFilterGetProperties (IntPtr audioFilter);

			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, SetLastError = false, EntryPoint = "jalbevioAudioFilterGetAudioFormat")]
			public static extern int jalbevioAudioFilterGetAudioFormat (IntPtr audioFilter);

			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, SetLastError = false, EntryPoint = "jalbevioAudioFilterGetSamplesPerSec")]
			public static extern int jalbevioAudioFilterGetSamplesPerSec (IntPtr audioFilter);

			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, SetLastError = false, EntryPoint = "jalbevioAudioFilterGetBitsPerSample")]
			public static extern int jalbevioAudioFilterGetBitsPerSample (IntPtr audioFilter);

			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, SetLastError = false, EntryPoint = "jalbevioAudioFilterGetChannels")]
			public static extern int jalbevioAudioFilterGetChannels (IntPtr audioFilter);

			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, SetLastError = false, EntryPoint = "jalbevioAudioFilterGetOutputAudioFormat")]
			public static extern int jalbevioAudioFilterGetOutputAudioFormat (IntPtr audioFilter);

			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, SetLastError = false, EntryPoint = "jalbevioAudioFilterGetOutputSamplesPerSec")]
			public static extern int jalbevioAudioFilterGetOutputSamplesPerSec (IntPtr audioFilter);

			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, SetLastError = false, EntryPoint = "jalbevioAudioFilterGetOutputBitsPerSample")]
			public static extern int jalbevioAudioFilterGetOutputBitsPerSample (IntPtr audioFilter);

			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, SetLastError = false, EntryPoint = "jalbevioAudioFilterGetOutputChannels")]
			public static extern int jalbevioAudioFilterGetOutputChannels (IntPtr audioFilter);

			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, SetLastError = false, EntryPoint = "jalbevioAudioFilterIsOpus")]
			[return: MarshalAs (UnmanagedType.I1)]
			public static extern bool jalbevioAudioFilterIsOpus (IntPtr audioFilter);
		}

		/// <summary>
		/// Zero means not initialized or already released.
		/// </summary>
		IntPtr audioFilter_ = IntPtr.Zero;
	}
}
