/*
 * Wraps a native audio recorder handle and relays its events to a managed listener. Initialize
 * creates the recorder and registers recorderEvent as its callback, which the native side invokes
 * with an event id. recorderEvent dispatches, under callbackLock_, to whatever listener
 * SetListener last installed, copying recorded audio into a managed array first. Resume and Pause
 * control capture on the handle, and Terminate releases it.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace JALBEVIO
{
	[EditorBrowsable(EditorBrowsableState.Never)] public class Recorder
	{
		/// <summary>
		/// Returns false if a recorder is already held or if the native call yields a zero handle.
		/// In either case no callback is registered.
		/// </summary>
		public bool Initialize (int samplesPerSec, int bitsPerSample, int channels, int deviceId)
		{
			if (recorder_ != IntPtr.Zero)
				return false;
			recorder_ = RecorderLibrary.jalbevioRecorderInitialize (samplesPerSec, bitsPerSample, channels, deviceId, "");
			if (recorder_ == IntPtr.Zero)
				return false;
			recorderEvent_ = new RecorderEvent (recorderEvent);
			RecorderLibrary.jalbevioRecorderSetEvent (recorder_, recorderEvent_, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
			return true;
		}

		/// <summary>
		/// Clears the handle only when the native release succeeds, so a failed Terminate can be
		/// retried.
		/// </summary>
		public bool Terminate ()
		{
			if (recorder_ == IntPtr.Zero)
				return false;
			if (RecorderLibrary.jalbevioRecorderRelease (recorder_))
			{
				recorder_ = IntPtr.Zero;
				return true;
			}
			return false;
		}

		/// <summary>
		/// These are the event ids sent by the native callback. recorderEvent casts the raw int to
		/// this type, and ids with no matching member fall through its switch unhandled.
		/// </summary>
		[Flags]
		enum ID
		{
			Resumed = 0x00000001,
			Paused = 0x00000002,
			AudioRecorded = 0x00000003,
		}

		/// <summary>
		/// Because recorderEvent calls the listener while holding the same lock, this blocks until
		/// any callback in progress finishes, so once it returns the old listener gets no more
		/// events. Passing null stops dispatch. The lock is reentrant, so a listener may call this
		/// from inside its own callback.
		/// </summary>
		public IRecorderListener SetListener (IRecorderListener listener)
		{
			lock (callbackLock_)
			{
				IRecorderListener oldListener = listener_;
				listener_ = listener;
				return oldListener;
			}
		}

		public bool Resume ()
		{
			return RecorderLibrary.jalbevioRecorderResume (recorder_);
		}

		/// <summary>
		/// The native suspend returns nothing, so unlike Resume this reports no result.
		/// </summary>
		public void Pause ()
		{
			RecorderLibrary.jalbevioRecorderSuspend (recorder_);
		}

		public bool IsActive
		{
			get
			{
				return RecorderLibrary.jalbevioRecorderIsActive (recorder_);
			}
		}

		public int SamplesPerSec
		{
			get
			{
				return RecorderLibrary.jalbevioRecorderGetSamplesPerSec (recorder_);
			}
		}

		public int BitsPerSample
		{
			get
			{
				return RecorderLibrary.jalbevioRecorderGetBitsPerSample (recorder_);
			}
		}

		public int Channels
		{
			get
			{
				return RecorderLibrary.jalbevioRecorderGetChannels (recorder_);
			}
		}

		public int DeviceId
		{
			get
			{
				return RecorderLibrary.jalbevioRecorderGetDeviceId (recorder_);
			}
		}

		public string DeviceName
		{
			get
			{
				return RecorderLibrary.jalbevioRecorderGetDeviceName (recorder_);
			}
			set
			{
				RecorderLibrary.jalbevioRecorderSetDeviceName (recorder_, value);
			}
		}

		delegate void RecorderEvent (int id, IntPtr data, int dataByteCount, IntPtr userData);

		/// <summary>
		/// Runs on whatever thread the native side calls from. For AudioRecorded, the listener gets
		/// its own copy of the bytes rather than the native pointer. For example, a count of 320
		/// gives a 320-byte array, and a count of 0 gives an empty one.
		/// </summary>
		void recorderEvent (int id, IntPtr data, int dataByteCount, IntPtr userData)
		{
			lock (callbackLock_)
			{
				if (listener_ == null)
					return;
				switch ((ID)id)
				{
					case ID.Resumed:
						listener_.Resumed ();
						break;
					case ID.Paused:
						listener_.Paused ();
						break;
					case ID.AudioRecorded:
						byte[] dataArray = new byte[dataByteCount];
						Marshal.Copy (data, dataArray, 0, dataByteCount);
						listener_.AudioRecorded (dataArray);
						break;
				}
			}
		}

		class RecorderLibrary
		{
			/// <summary>
			/// Strings in these declarations are marshaled as UTF-16 (CharSet.Unicode), unlike
			/// AudioFilter's ANSI strings.
			/// </summary>
			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "jalbevioRecorderInitialize")]
			public static extern IntPtr jalbevioRecorderInitialize (int samplesPerSec, int bitsPerSample, int channels, int deviceId, string type);

			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "jalbevioRecorderRelease")]
			[return: MarshalAs (UnmanagedType.I1)]
			public static extern bool jalbevioRecorderRelease (IntPtr recorder);

			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "jalbevioRecorderSetEvent")]
			[return: MarshalAs (UnmanagedType.I1)]
			public static extern bool jalbevioRecorderSetEvent (IntPtr recorder, RecorderEvent callBack, IntPtr userData, IntPtr oldCallBack, IntPtr oldUserData);

			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "jalbevioRecorderResume")]
			[return: MarshalAs (UnmanagedType.I1)]
			public static extern bool jalbevioRecorderResume (IntPtr recorder);

			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "jalbevioRecorderSuspend")]
			public static extern void jalbevioRecorderSuspend (IntPtr recorder);

			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "jalbevioRecorderIsActive")]
			[return: MarshalAs (UnmanagedType.I1)]
			public static extern bool jalbevioRecorderIsActive (IntPtr recorder);

			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "jalbevioRecorderGetSamplesPerSec")]
			public static extern int jalbevioRecorderGetSamplesPerSec (IntPtr recorder);

			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "jalbevioRecorderGetBitsPerSample")]
			public static extern int jalbevioRecorderGetBitsPerSample (IntPtr recorder);

			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "jalbevioRecorderGetChannels")]
			public static extern int jalbevioRecorderGetChannels (IntPtr recorder);

			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "jalbevioRecorderGetDeviceId")]
			public static extern int jalbevioRecorderGetDeviceId (IntPtr recorder);

			/// <summary>
			/// The runtime converts the returned pointer to a string and frees it with
			/// CoTaskMemFree, so the native side must allocate it that way.
			/// </summary>
			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "jalbevioRecorderGetDeviceName")]
			public static extern string jalbevioRecorderGetDeviceName (IntPtr recorder);

			[DllImport ("xcwrapper.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "jalbevioRecorderSetDeviceName")]
			[return: MarshalAs (UnmanagedType.I1)]
			public static extern bool jalbevioRecorderSetDeviceName (IntPtr recorder, string deviceName);
		}

		/// <summary>
		/// Holding the delegate in a field keeps it reachable while the native side holds its
		/// function pointer. A delegate referenced only during the registering call could be
		/// collected while callbacks still arrive.
		/// </summary>
		RecorderEvent recorderEvent_;
		IntPtr recorder_ = IntPtr.Zero;
		IRecorderListener listener_;
		/// <summary>
		/// Serializes SetListener against the native callback so listener_ never changes during a
		/// dispatch.
		/// </summary>
		object callbackLock_ = new object ();
	}
}
