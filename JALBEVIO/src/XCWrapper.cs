using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace JALBEVIO
{
	/// <summary>
	/// Wrapper API.
	/// </summary>
	public class XCWrapper : IDisposable
	{
		/// <summary>
		/// Property exception.
		/// </summary>
		public class PropertyException : Exception
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="XCWrapper.PropertyException"/> class.
			/// </summary>
			public PropertyException()
			{
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="XCWrapper.PropertyException"/> class.
			/// </summary>
			/// <param name="message">Message.</param>
			public PropertyException(string message) : base(message)
			{
			}
		}

		/// <summary>
		/// This is the managed copy of one event built inside the callback. The string field is
		/// already converted from the native pointer.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private class JalbevioResult
		{
			/// <summary>
			/// This holds the event kind copied from the native RESULT.
			/// </summary>
			public RESULT_STATE state_;
			/// <summary>
			/// This is never null; an empty string stands in when the native pointer is zero.
			/// </summary>
			public string result_;
		}

		/// <summary>
		/// Native result data.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct RESULT
		{
			/// <summary>
			/// Result state.
			/// </summary>
			public RESULT_STATE state;
			/// <summary>
			/// Result string pointer.
			/// </summary>
			public IntPtr result;
		}

		/// <summary>
		/// Result states.
		/// </summary>
		public enum RESULT_STATE
		{
			/// <summary>
			/// Thread start.
			/// </summary>
			ThreadStarted = 0,
			/// <summary>
			/// Thread end.
			/// </summary>
			ThreadEnded,
			/// <summary>
			/// Speech data input has started.
			/// </summary>
			Resumed,
			/// <summary>
			/// Speech data input has completed.
			/// </summary>
			Paused,
			/// <summary>
			/// Utterance detection has started.
			/// </summary>
			UtteranceStarted,
			/// <summary>
			/// Utterance detection has completed.
			/// </summary>
			UtteranceEnded,
			/// <summary>
			/// Utterance is too long.
			/// </summary>
			UtteranceTooLong,
			/// <summary>
			/// Utterance is too loud.
			/// </summary>
			UtteranceTooLoud,
			/// <summary>
			/// Recognition result has been created.
			/// </summary>
			ResultCreated,
			/// <summary>
			/// Recognition result has been updated.
			/// </summary>
			ResultUpdated,
			/// <summary>
			/// Recognition result has been accepted.
			/// </summary>
			ResultAccepted,
			/// <summary>
			/// Recognition result has been rejected.
			/// </summary>
			ResultRejected,
			/// <summary>
			/// ServerStateLookupError
			/// </summary>
			ServerStateLookupError,
			/// <summary>
			/// ServerStateConnectError
			/// </summary>
			ServerStateConnectError,
			/// <summary>
			/// ServerStateConfirmError
			/// </summary>
			ServerStateConfirmError,
			/// <summary>
			/// ServerStateValidateError
			/// </summary>
			ServerStateValidateError,
			/// <summary>
			/// ServerStateCancelledConnecting
			/// </summary>
			ServerStateCancelledConnecting,
			/// <summary>
			/// ServerStateConnected.
			/// </summary>
			ServerStateConnected,
			/// <summary>
			/// ServerStateSendError
			/// </summary>
			ServerStateSendError,
			/// <summary>
			/// ServerStateRecvError
			/// </summary>
			ServerStateRecvError,
			/// <summary>
			/// ServerStateDisconnectedByForce
			/// </summary>
			ServerStateDisconnectedByForce,
			/// <summary>
			/// ServerStateServerBusy
			/// </summary>
			ServerStateServerBusy,
			/// <summary>
			/// ServerStateResponseError
			/// </summary>
			ServerStateResponseError,
			/// <summary>
			/// LicenseError
			/// </summary>
			LicenseError,
			/// <summary>
			/// UtteranceBandwidthError
			/// </summary>
			UtteranceBandwidthError = 92,
			/// <summary>
			/// ServerStateServerAction
			/// </summary>
			ServerStateServerAction = 2000,
		}

		/// <summary>
		/// This signature must match the native callback: a pointer to a RESULT and the user-data
		/// pointer given at registration.
		/// </summary>
		private delegate void ResultEventCallBack(IntPtr result, IntPtr userData);

		/// <summary>
		/// This field keeps the registered delegate reachable for as long as this object lives.
		/// </summary>
		private ResultEventCallBack resultEventCallBack_ = null;

		/// <summary>
		/// The recognizer pointer.
		/// </summary>
		private IntPtr recognizer_ = System.IntPtr.Zero;

		/// <summary>
		/// The IXCWrapperListener listener_.
		/// </summary>
		private IXCWrapperListener listener_ = null;

		/// <summary>
		/// The callback lock.
		/// </summary>
		private object callbackLock_ = new Object();

		/// <summary>
		/// Immutable string marshaler.
		/// </summary>
		private class ImmutableStringMarshaler : ICustomMarshaler
		{
			/// <summary>
			/// The runtime calls GetInstance by reflection when it finds a custom marshaler. The
			/// cookie is not used, and each call returns a new instance.
			/// </summary>
			internal static ICustomMarshaler GetInstance(string cookie)
			{
				return new ImmutableStringMarshaler();
			}

			/// <summary>
			/// The native UTF-16 string is copied into a new managed string, so the result stays
			/// valid after the native buffer changes.
			/// </summary>
			internal object MarshalNativeToManaged(IntPtr pNativeData)
			{
				return Marshal.PtrToStringUni(pNativeData);
			}

			/// <summary>
			/// This intentionally does nothing. The native library keeps ownership of every string
			/// it returns, and the wrapper must not free them.
			/// </summary>
			internal void CleanUpNativeData(IntPtr pNativeData)
			{
			}

			object ICustomMarshaler.MarshalNativeToManaged(IntPtr pNativeData)
			{
				return MarshalNativeToManaged(pNativeData);
			}

			void ICustomMarshaler.CleanUpNativeData(IntPtr pNativeData)
			{
				CleanUpNativeData(pNativeData);
			}

			/// <summary>
			/// The marshaler supports only native-to-managed return values, so passing a managed
			/// string through it throws.
			/// </summary>
			IntPtr ICustomMarshaler.MarshalManagedToNative(object ManagedObj)
			{
				throw new NotSupportedException();
			}

			void ICustomMarshaler.CleanUpManagedData(object ManagedObj)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// A size is never needed because this marshaler is used only on return values.
			/// </summary>
			int ICustomMarshaler.GetNativeDataSize()
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Extern definitions
		/// </summary>
		private class XCWrapperLibrary
		{
			/// <summary>
			/// The import uses StdCall and UTF-16 strings, which must match how xcwrapper.dll
			/// exports these functions. CharSet.Unicode is what makes the string parameters arrive
			/// as wide strings.
			/// </summary>
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			public static extern IntPtr jalbevioInitialize(bool threading, string tablePathName, string logFileName);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioTerminate(IntPtr recognizer);
			/// <summary>
			/// The MarshalType text must match the nested type's full name, written with a plus
			/// sign, in every declaration that uses it. Renaming or moving ImmutableStringMarshaler
			/// breaks all these imports at call time.
			/// </summary>
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioGetVersion();
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioGetInternalVersion(string libraryName);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioGetEncoding(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetResultEvent(IntPtr recognizer, ResultEventCallBack callBack, IntPtr userData, IntPtr oldCallBack, IntPtr oldUserData);


			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioLoadRecognizer(IntPtr recognizer, string recognizerFileName);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioUnloadRecognizer(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioResetRecognizer(IntPtr recognizer);

			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioLoadErrorTracer(IntPtr recognizer, string errorTracerFileName);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioUnloadErrorTracer(IntPtr recognizer);

			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioLoadSpeakerRecognizer(IntPtr recognizer, string speakerRecognizerFileName);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			public static extern int jalbevioGetOperationMode(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioUnloadSpeakerRecognizer(IntPtr recognizer);

			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetGrammars(IntPtr recognizer, string grammarFileNames);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioLoadGrammar(IntPtr recognizer, string grammarFileName);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioUnloadGrammar(IntPtr recognizer, string grammarName);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioEnableGrammar(IntPtr recognizer, string grammarName, string ruleName, bool enabled);
			/// <summary>
			/// The StringBuilder is the buffer the native side writes the names into, and the int
			/// argument is the buffer's size in characters, including the terminator.
			/// </summary>
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern int jalbevioListGrammars(IntPtr recognizer, System.Text.StringBuilder grammarNamesBuffer, int grammarNamesBufferLength);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioHasActiveGrammars(IntPtr recognizer);

			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioGetRecognizerProperty(IntPtr recognizer, string propertyName, string recognizerFileName);

			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSaveProfile(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioResetProfile(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioRemoveProfile(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern int jalbevioAdaptProfile(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern int jalbevioGetProfileAdaptationTime(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern int jalbevioMergeProfileAdaptationData(IntPtr recognizer, int count, string profileIds);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioClearProfileAdaptationData(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetProfileData(IntPtr recognizer, string profileData);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioGetProfileData(IntPtr recognizer);

			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetProfilePathName(IntPtr recognizer, string profilePathName);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioGetProfilePathName(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetSpeedVsAccuracy(IntPtr recognizer, float speedVsAccuracy);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.R4)]
			public static extern float jalbevioGetSpeedVsAccuracy(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetConfidenceLevel(IntPtr recognizer, float confidenceLevel);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.R4)]
			public static extern float jalbevioGetConfidenceLevel(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetAdaptationConfidenceLevel(IntPtr recognizer, float adaptationConfidenceLevel);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.R4)]
			public static extern float jalbevioGetAdaptationConfidenceLevel(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetCompleteTimeout(IntPtr recognizer, int completeTimeout);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern int jalbevioGetCompleteTimeout(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetWildcardModelPenalty(IntPtr recognizer, float wildcardModelPenalty);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.R4)]
			public static extern float jalbevioGetWildcardModelPenalty(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetRecallVsPrecision(IntPtr recognizer, float recallVsPrecision);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.R4)]
			public static extern float jalbevioGetRecallVsPrecision(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetMode(IntPtr recognizer, MODE mode);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern MODE jalbevioGetMode(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetResultMode(IntPtr recognizer, RESULT_MODE resultMode);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern RESULT_MODE jalbevioGetResultMode(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetResultUpdatedInterval(IntPtr recognizer, int resultUpdatedInterval);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern int jalbevioGetResultUpdatedInterval(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetLearning(IntPtr recognizer, int learning);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern int jalbevioGetLearning(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetProfileId(IntPtr recognizer, string profileId);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioGetProfileId(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetProfileWords(IntPtr recognizer, string profileWords);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioGetProfileWords(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetTextualContext(IntPtr recognizer, string textualContext);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioGetTextualContext(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetKeepFillerToken(IntPtr recognizer, int keepFillerToken);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern int jalbevioGetKeepFillerToken(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetUnifiedFillerToken(IntPtr recognizer, string unifiedFillerToken);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioGetUnifiedFillerToken(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetFilterProperties(IntPtr recognizer, string filterProperties);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioGetFilterProperties(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetKeepAttribute(IntPtr recognizer, bool keepAttribute);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioGetKeepAttribute(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetMaxDecodingTime(IntPtr recognizer, int maxDecodingTime);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern int jalbevioGetMaxDecodingTime(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetMaxResponseTime(IntPtr recognizer, int maxResponseTime);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern int jalbevioGetMaxResponseTime(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetMaxDecodingRate(IntPtr recognizer, float maxDecodingRate);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.R4)]
			public static extern float jalbevioGetMaxDecodingRate(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetTargetResponseTime(IntPtr recognizer, int targetResponseTime);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern int jalbevioGetTargetResponseTime(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetTargetDecodingRate(IntPtr recognizer, float targetDecodingRate);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.R4)]
			public static extern float jalbevioGetTargetDecodingRate(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetAudioLogPathName(IntPtr recognizer, string audioLogPathName);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioGetAudioLogPathName(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetAudioLogFileName(IntPtr recognizer, string audioLogFileName);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioGetAudioLogFileName(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetAudioLogFormat(IntPtr recognizer, AUDIO_LOG_FORMAT audioLogFormat);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern AUDIO_LOG_FORMAT jalbevioGetAudioLogFormat(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetRecordingAudioLogPathName(IntPtr recognizer, string recordingAudioLogPathName);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioGetRecordingAudioLogPathName(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetRecordingAudioLogFileName(IntPtr recognizer, string recordingAudioLogFileName);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioGetRecordingAudioLogFileName(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetRecordingAudioLogFormat(IntPtr recognizer, AUDIO_LOG_FORMAT recordingAudioLogFormat);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern AUDIO_LOG_FORMAT jalbevioGetRecordingAudioLogFormat(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetRecordingAudioLogFileInfo(IntPtr recognizer, string recordingAudioLogFileInfo, int options);
			/// <summary>
			/// The options value is passed by reference, so the native side can write the options
			/// that accompany the file info.
			/// </summary>
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioGetRecordingAudioLogFileInfo(IntPtr recognizer, ref int options);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetSamplesPerSec(IntPtr recognizer, int samplesPerSec);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern int jalbevioGetSamplesPerSec(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetDeviceId(IntPtr recognizer, int deviceId);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern int jalbevioGetDeviceId(IntPtr recognizer, string deviceName);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetDeviceName(IntPtr recognizer, string deviceName);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioGetDeviceName(IntPtr recognizer, int deviceId);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetDeviceInfo(IntPtr recognizer, int type, int value);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern int jalbevioGetDeviceInfo(IntPtr recognizer, int type);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetProperties(IntPtr recognizer, string properties);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioGetProperties(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetServerProperties(IntPtr recognizer, string properties);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioGetServerProperties(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioSetLicenseData(IntPtr recognizer, string serviceId, string servicePassword, string lisenceData, string serverURL);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetSegmenterType(IntPtr recognizer, string segmenterType);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioGetSegmenterType(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioSetSegmenterProperties(IntPtr recognizer, string segmenterProperties);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioGetSegmenterProperties(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern int jalbevioUpdateSegmenterProperties(IntPtr recognizer, [MarshalAs(UnmanagedType.LPArray)] Byte[] utteranceData, int utteranceDataByteCount);

			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioResume(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioPause(IntPtr recognizer, bool cancel, bool blocking);

			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioFeedDataResume(IntPtr recognizer, bool viaSegmenter, int audioFormat, int channels);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioFeedData(IntPtr recognizer, [MarshalAs(UnmanagedType.LPArray)] Byte[] utteranceData, int utteranceDataByteCount);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioFeedDataPause(IntPtr recognizer, bool cancel, bool blocking);

			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioIsRecognizing(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioIsActive(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern int jalbevioGetBufferedDataByteCount(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern int jalbevioGetBufferedUtteranceCount(IntPtr recognizer);

			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioGetSegmentedAudioLogFileName(IntPtr recognizer);

			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I8)]
			public static extern long jalbevioGetSegmentedAudioSampleCount(IntPtr recognizer);

			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioGetRecordedAudioLogFileName(IntPtr recognizer);

			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern AUDIO_LOG_FORMAT jalbevioGetRecordedAudioLogFormat(IntPtr recognizer);

			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioGetRecordedAudioLogFormatString(IntPtr recognizer);

			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I8)]
			public static extern long jalbevioGetRecordedAudioSampleCount(IntPtr recognizer);

			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern int jalbevioGetVolume(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern int jalbevioGetSNR(IntPtr recognizer, int mode);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern int jalbevioGetThreshold(IntPtr recognizer);

			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioGetExtendedResultData(IntPtr recognizer, int type);
			/// <summary>
			/// The Out arrays are filled by the native side, up to count entries each.
			/// </summary>
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern int jalbevioGetLidScores(IntPtr recognizer, int count, [Out, MarshalAs(UnmanagedType.LPArray)] int[] languages, [Out, MarshalAs(UnmanagedType.LPArray)] float[] scores);

			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern int jalbevioDeleteAudioLogFiles(IntPtr recognizer, int days, int sizeMegaBytes);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern int jalbevioDeleteRecordingAudioLogFiles(IntPtr recognizer, int days, int sizeMegaBytes);

			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioGetLastErrorMessage(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I4)]
			public static extern int jalbevioGetLastErrorCode(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioDecode(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioCancelRecognizing(IntPtr recognizer);

			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioEnroll(IntPtr recognizer, ENROLL_MODE enrollMode);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioEnrollWithTimeTags(IntPtr recognizer, ENROLL_MODE enrollMode, string timetag);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioVerify(IntPtr recognizer, ref float score, ref float rawScore);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioVerifyWithTimeTags(IntPtr recognizer, ref float score, ref float rawScore, string timetag);
			/// <summary>
			/// profileIds is a raw pointer to an array of wide-string pointers that the caller
			/// builds. The score arrays are filled on output.
			/// </summary>
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioVerifyProfiles(IntPtr recognizer, int count, IntPtr profileIds, [Out, MarshalAs(UnmanagedType.LPArray)] float[] scores, [Out, MarshalAs(UnmanagedType.LPArray)] float[] rawScores);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioVerifyProfilesWithTimeTags(IntPtr recognizer, int count, IntPtr profileIds, [Out, MarshalAs(UnmanagedType.LPArray)] float[] scores, [Out, MarshalAs(UnmanagedType.LPArray)] float[] rawScores, string timetag);
			/// <summary>
			/// classCount and classScores are passed by reference as single values, so the native
			/// side writes through pointers to them.
			/// </summary>
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioClassify(IntPtr recognizer, ref int classCount, ref float classScores);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioClassifyProfiles(IntPtr recognizer, int count, IntPtr profileIds, [Out, MarshalAs(UnmanagedType.LPArray)] int[] classCount, [Out, MarshalAs(UnmanagedType.LPArray)] float[] classScores);

			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "JALBEVIO.XCWrapper+ImmutableStringMarshaler")]
			public static extern string jalbevioFilter(IntPtr recognizer, string text, string filterProperties);

			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioConnect(IntPtr recognizer, string grammarFileNames);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioDisconnect(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioIsConnecting(IntPtr recognizer);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioIsConnected(IntPtr recognizer);
			/// <summary>
			/// This function takes no recognizer handle, so Sleep works even before Initialize.
			/// </summary>
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			public static extern void jalbevioSleep(int timeout);

			/// <summary>
			/// This takes no recognizer handle and can be called without an initialized instance.
			/// </summary>
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioValidateSpoken(string spoken, string language);
			/// <summary>
			/// The StringBuilder is the output buffer, and length gives its size in characters,
			/// including the terminator.
			/// </summary>
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			public static extern int jalbevioNormalizeSpoken(string spoken, System.Text.StringBuilder normalizeSpoken, int length, string language);
			[DllImport("xcwrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool jalbevioCheckWord(IntPtr recognizer, string written, string spoken);
		}

		/// <summary>
		/// AUDIO format.
		/// </summary>
		public enum AUDIO_FORMAT
		{
			/// <summary>
			/// LSB
			/// </summary>
			LSB = 1,
			/// <summary>
			/// MSB
			/// </summary>
			MSB,
			/// <summary>
			/// mu-Law
			/// </summary>
			muLaw,
			/// <summary>
			/// A-Law
			/// </summary>
			ALaw,
			/// <summary>
			/// Speex
			/// </summary>
			SPEEX = 7,
			/// <summary>
			/// Automatic Detection
			/// </summary>
			AutoDetection = 7
		}

		/// <summary>
		/// AUDIO log format.
		/// </summary>
		public enum AUDIO_LOG_FORMAT
		{
			/// <summary>
			/// Unknown
			/// </summary>
			Unknown = -1,
			/// <summary>
			/// MSB
			/// </summary>
			MSB = 0,
			/// <summary>
			/// Wave
			/// </summary>
			Wave,
			/// <summary>
			/// Speex
			/// </summary>
			SPEEX,
			/// <summary>
			/// RecordedLSB
			/// </summary>
			RecordedLSB = -255,
			/// <summary>
			/// RecordedMSB
			/// </summary>
			RecordedMSB,
			/// <summary>
			/// RecordedmuLaw
			/// </summary>
			RecordedmuLaw,
			/// <summary>
			/// RecordedALaw
			/// </summary>
			RecordedALaw,
			/// <summary>
			/// RecordedLSBWave
			/// </summary>
			RecordedLSBWave = -249,
			/// <summary>
			/// RecordedmuLawWave
			/// </summary>
			RecordedmuLawWave,
			/// <summary>
			/// RecordedALawWave
			/// </summary>
			RecordedALawWave,
			/// <summary>
			/// RecordedSPEEX
			/// </summary>
			RecordedSPEEX,
			/// <summary>
			/// RecordedSPEEXAMI
			/// </summary>
			RecordedSPEEXAMI,
			/// <summary>
			/// RecordedOPUS
			/// </summary>
			RecordedOPUS,
			/// <summary>
			/// RecordedOPUSAMI
			/// </summary>
			RecordedOPUSAMI,
			/// <summary>
			/// RecordedFLAC
			/// </summary>
			RecordedFLAC,
			/// <summary>
			/// RecordedMP3
			/// </summary>
			RecordedMP3,
			/// <summary>
			/// RecordedAMR
			/// </summary>
			RecordedAMR,
			/// <summary>
			/// RecordedIMAADPCM
			/// </summary>
			RecordedIMAADPCM,
			/// <summary>
			/// RecordedASF
			/// </summary>
			RecordedASF,
			/// <summary>
			/// RecordedMP4
			/// </summary>
			RecordedMP4,
			/// <summary>
			/// RecordedOKIADPCM
			/// </summary>
			RecordedOKIADPCM,
			/// <summary>
			/// RecordedUNKNWONADPCM
			/// </summary>
			RecordedUNKNWONADPCM,
			/// <summary>
			/// RecordedWEBM
			/// </summary>
			RecordedWEBM,
		}

		/// <summary>
		/// Enroll mode.
		/// </summary>
		public enum ENROLL_MODE
		{
			/// <summary>
			/// Overwrite
			/// </summary>
			Overwrite = 0,
			/// <summary>
			/// Append
			/// </summary>
			Append
		}

		/// <summary>
		/// Modes
		/// </summary>
		[Flags]
		public enum MODE
		{
			/// <summary>
			/// Recognition mode
			/// </summary>
			Recognition = 0x00000001,
			/// <summary>
			/// Result mode
			/// </summary>
			Result = 0x00000002,
			/// <summary>
			/// AlterNative mode
			/// </summary>
			AlterNative = 0x00000004,
			/// <summary>
			/// Confidence mode
			/// </summary>
			Confidence = 0x00000008,

			/// <summary>
			/// ExtendedTimeTag mode
			/// </summary>
			ExtendedTimeTag = 0x00000040,
			/// <summary>
			/// TranslatedWrittenText mode
			/// </summary>
			TranslatedWrittenText = 0x00000400,
			/// <summary>
			/// ExtendedSpokenForm mode
			/// </summary>
			ExtendedSpokenForm = 0x00001000,
			/// <summary>
			/// ExtendedSpokenFormOnUpdated mode
			/// </summary>
			ExtendedSpokenFormOnUpdated = 0x00002000,
			/// <summary>
			/// ExtendedResultData mode
			/// </summary>
			ExtendedResultData = 0x00004000,
			/// <summary>
			/// ConfidenceOnUpdated mode
			/// </summary>
			ConfidenceOnUpdated = 0x00010000,
			/// <summary>
			/// ExtendedTimeTagOnUpdated mode
			/// </summary>
			ExtendedTimeTagOnUpdated = 0x00020000,
			/// <summary>
			/// NBestResultData mode
			/// </summary>
			NBestResultData = 0x00080000,
			/// <summary>
			/// TranslatedWrittenTextOnUpdated mode
			/// </summary>
			TranslatedWrittenTextOnUpdated = 0x00100000,

			/// <summary>
			/// ProsodyResult mode
			/// </summary>
			ProsodyResult = 0x00400000
		}

		/// <summary>
		/// Operetion modes
		/// </summary>
		public enum OPERATION_MODE
		{
			/// <summary>
			/// OPERATION_MODE_UNKNOWN
			/// </summary>
			Unknown = -1,
			/// <summary>
			/// Local recognition mode
			/// </summary>
			Local = 0,
			/// <summary>
			/// DSR recognition mode
			/// </summary>
			DSR,
			/// <summary>
			/// End to End recognition mode
			/// </summary>
			E2E
		}

		/// <summary>
		/// Result modes
		/// </summary>
		[Flags]
		public enum RESULT_MODE
		{
			/// <summary>
			/// Recognizer AudioFileName mode
			/// </summary>
			RecognizerAudioFileName = 0x00000001,
			/// <summary>
			/// Recognizer WordsForm mode
			/// </summary>
			RecognizerWordsForm = 0x00000002,
			/// <summary>
			/// Recognizer WordsTimeTag mode
			/// </summary>
			RecognizerWordsTimeTag = 0x00000004,
			/// <summary>
			/// Recognizer WordsConfidence mode
			/// </summary>
			RecognizerWordsConfidence = 0x00000008,
			/// <summary>
			/// Recognizer WordsJaPhonemeCount mode
			/// </summary>
			RecognizerWordsJaPhonemeCount = 0x00000010,
			/// <summary>
			/// Recognizer WordsProsodyTag mode
			/// </summary>
			RecognizerWordsProsodyTag = 0x00000020,
			/// <summary>
			/// Recognizer PhonemesForm mode
			/// </summary>
			RecognizerPhonemesForm = 0x00000040,

			/// <summary>
			/// Recognizer PhonemesTimeTag mode
			/// </summary>
			RecognizerPhonemesTimeTag = 0x00000080,
			/// <summary>
			/// Recognizer PhonemesProsodyTag mode
			/// </summary>
			RecognizerPhonemesProsodyTag = 0x00000100,
			/// <summary>
			/// Recognizer RuleTags mode
			/// </summary>
			RecognizerRuleTags = 0x00000400,
			/// <summary>
			/// ErrorTracer ErrorsType mode
			/// </summary>
			ErrorTracerErrorsType = 0x00000800,
			/// <summary>
			/// ErrorTracer ErrorsScore mode
			/// </summary>
			ErrorTracerErrorsScore = 0x00001000,
			/// <summary>
			/// ErrorTracer ErrorsTimeTag mode
			/// </summary>
			ErrorTracerErrorsTimeTag = 0x00002000,
			/// <summary>
			/// ErrorTracer ErrorsWordIndex mode
			/// </summary>
			ErrorTracerErrorsWordIndex = 0x00004000,
			/// <summary>
			/// ErrorTracer ErrorsPhonemeIndex mode
			/// </summary>
			ErrorTracerErrorsPhonemeIndex = 0x00008000,
			/// <summary>
			/// ErrorTracer ProbableErrorsType mode
			/// </summary>
			ErrorTracerProbableErrorsType = 0x00010000,
			/// <summary>
			/// ErrorTracer ProbableErrorsCount mode
			/// </summary>
			ErrorTracerProbableErrorsCount = 0x00020000,

			/// <summary>
			/// Recognizer WordsFormOnUpdate mode
			/// </summary>
			RecognizerWordsFormOnUpdate = 0x00100000,
			/// <summary>
			/// Recognizer WordsSpokenFormOnUpdate mode
			/// </summary>
			RecognizerWordsSpokenFormOnUpdate = 0x00200000,
			/// <summary>
			/// Recognizer WordsTimeTagOnUpdate mode
			/// </summary>
			RecognizerWordsTimeTagOnUpdate = 0x00400000,
			/// <summary>
			/// Recognizer WordsConfidenceOnUpdate mode
			/// </summary>
			RecognizerWordsConfidenceOnUpdate = 0x00800000,
			/// <summary>
			/// Recognizer RuleNameOnUpdate mode
			/// </summary>
			RecognizerRuleNameOnUpdate = 0x01000000,
			/// <summary>
			/// Recognizer RuleTagsOnUpdate mode
			/// </summary>
			RecognizerRuleTagsOnUpdate = 0x02000000,
			/// <summary>
			/// Recognizer ConfidenceOnUpdate mode
			/// </summary>
			RecognizerConfidenceOnUpdate = 0x04000000
		}

		/// <summary>
		/// Releases the recognizer.
		/// </summary>
		public void Dispose()
		{
			// Releasing first and then suppressing finalization keeps the finalizer from running
			// Terminate a second time after an explicit Dispose.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~XCWrapper()
		{
			// This runs only if Dispose was never called. It still releases the native recognizer
			// through Terminate.
			Dispose(false);
		}

		/// <summary>
		/// The Dispose.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// Native termination runs for both the explicit Dispose path and the finalizer path,
			// because the recognizer is unmanaged and must be released either way. Terminate's
			// zero check makes this a no-op once the handle has been released.
			Terminate();
		}

		/// <summary>
		/// Initialize the recognizer with the specified tablePathName and logFileName.
		/// </summary>
		/// <param name="threading">If set to <c>true</c> threading.</param>
		/// <param name="tablePathName">Table path name.</param>
		/// <param name="logFileName">Log file name.</param>
		/// <example>
		/// <code>
		/// XCWrapper xcWrapper = new XCWrapper();
		/// </code>
		/// </example>
		public bool Initialize(bool threading, string tablePathName, string logFileName)
		{
			// A second call on a live instance returns false without touching the existing native
			// recognizer. Call Terminate first to re-initialize.
			if (this.recognizer_ != IntPtr.Zero)
			{
				return false;
			}

			// A zero handle means the native side could not create a recognizer. The field then
			// stays zero, so a later Initialize can try again.
			this.recognizer_ = XCWrapperLibrary.jalbevioInitialize(threading, tablePathName, logFileName);
			if (this.recognizer_ == IntPtr.Zero)
			{
				return false;
			}

			// The delegate is stored in a field so the garbage collector cannot collect it while
			// the native library still holds the function pointer. A delegate created only for the
			// call could be collected, and a later native callback would then jump into freed
			// code.
			this.resultEventCallBack_ = resultEventCallBack;
			// This registers the instance method as the only result-event receiver for this
			// recognizer. The user-data and old-callback slots are passed as zero, so nothing is
			// passed back for them and the previous handler is not asked for.
			XCWrapperLibrary.jalbevioSetResultEvent(this.recognizer_, this.resultEventCallBack_, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);

			return true;
		}

		/// <summary>
		/// Terminate this instance.
		/// </summary>
		/// <example>
		/// <code>
		/// XCWrapper xcWrapper = new XCWrapper();
		/// xcWrapper.Initialize(true, "", "");
		/// xcWrapper.Terminate();
		/// </code>
		/// </example>
		public bool Terminate()
		{
			if (this.recognizer_ == IntPtr.Zero)
			{
				return false;
			}

			// The handle is cleared only when native termination reports success. On failure the
			// instance keeps the handle, and Terminate can be called again.
			if (XCWrapperLibrary.jalbevioTerminate(this.recognizer_) == false)
			{
				return false;
			}

			// Clearing the handle makes a repeated Terminate, including the one from Dispose or
			// the finalizer, return false instead of terminating the same native object twice.
			this.recognizer_ = IntPtr.Zero;
			return true;
		}

		/// <summary>
		/// Gets the version.
		/// </summary>
		/// <returns>The version.</returns>
		/// <example>
		/// <code>
		/// XCWrapper xcWrapper = new XCWrapper();
		/// xcWrapper.Initialize(true, "", "");
		/// String strVersion = xcWrapper.GetVersion();
		/// xcWrapper.Terminate();
		/// </code>
		/// </example>
		public string GetVersion()
		{
			// No recognizer handle is passed, so the version can be read before Initialize.
			return XCWrapperLibrary.jalbevioGetVersion();
		}

		/// <summary>
		/// Gets the internal version.
		/// </summary>
		/// <param name="libraryName">Library name.</param>
		/// <returns>The internal version.</returns>
		/// <example>
		/// <code>
		/// XCWrapper xcWrapper = new XCWrapper();
		/// xcWrapper.Initialize(true, "", "");
		/// String strVersion = xcWrapper.GetInternalVersion();
		/// xcWrapper.Terminate();
		/// </code>
		/// </example>
		public string GetInternalVersion(string libraryName = "")
		{
			// The default empty name is passed as an empty string, not as null.
			return XCWrapperLibrary.jalbevioGetInternalVersion(libraryName);
		}

		/// <summary>
		/// Gets the encoding.
		/// </summary>
		/// <returns>The encoding.</returns>
		/// <example>
		/// <code>
		/// XCWrapper xcWrapper = new XCWrapper();
		/// xcWrapper.Initialize(true, "", "");
		/// String encoding = xcWrapper.GetEncoding();
		/// xcWrapper.Terminate();
		/// </code>
		/// </example>
		public string GetEncoding()
		{
			return XCWrapperLibrary.jalbevioGetEncoding(recognizer_);
		}

		/// <summary>
		/// Sets the listener.
		/// </summary>
		/// <returns>The old listener.</returns>
		/// <param name="listener">Listener.</param>
		/// <example>
		/// <code>
		/// XCWrapper xcWrapper = new XCWrapper();
		/// xcWrapper.Initialize(true, "", "");
		/// xcWrapper.SetListener(listener);
		/// xcWrapper.Terminate();
		/// </code>
		/// </example>
		public IXCWrapperListener SetListener(IXCWrapperListener listener)
		{
			// Swapping under the callback lock means an event being dispatched finishes with the
			// listener it started with. The previous listener is returned so the caller can
			// restore it.
			lock(callbackLock_)
			{
				IXCWrapperListener old = listener_;
				listener_ = listener;
				return old;
			}
		}

		/// <summary>
		/// Loads the recognizer.
		/// </summary>
		/// <returns><c>true</c>, if recognizer was loaded, <c>false</c> otherwise.</returns>
		/// <param name="recognizerFileName">Recognizer file name.</param>
		public bool LoadRecognizer(string recognizerFileName)
		{
			return XCWrapperLibrary.jalbevioLoadRecognizer(this.recognizer_, recognizerFileName);
		}

		/// <summary>
		/// Unloads the recognizer.
		/// </summary>
		/// <returns><c>true</c>, if recognizer was unloaded, <c>false</c> otherwise.</returns>
		public bool UnloadRecognizer()
		{
			return XCWrapperLibrary.jalbevioUnloadRecognizer(this.recognizer_);
		}

		/// <summary>
		/// Resets the recognizer.
		/// </summary>
		/// <returns><c>true</c>, if recognizer was reset, <c>false</c> otherwise.</returns>
		public bool ResetRecognizer()
		{
			return XCWrapperLibrary.jalbevioResetRecognizer(this.recognizer_);
		}

		/// <summary>
		/// Loads the error tracer.
		/// </summary>
		/// <returns><c>true</c>, if error tracer was loaded, <c>false</c> otherwise.</returns>
		/// <param name="errorTracerFileName">Error tracer file name.</param>
		public bool LoadErrorTracer(string errorTracerFileName)
		{
			return XCWrapperLibrary.jalbevioLoadErrorTracer(this.recognizer_, errorTracerFileName);
		}

		/// <summary>
		/// Unloads the error tracer.
		/// </summary>
		/// <returns><c>true</c>, if error tracer was unloaded, <c>false</c> otherwise.</returns>
		public bool UnloadErrorTracer()
		{
			return XCWrapperLibrary.jalbevioUnloadErrorTracer(this.recognizer_);
		}

		/// <summary>
		/// Loads the speaker recognizer.
		/// </summary>
		/// <returns><c>true</c>, if speaker recognizer was loaded, <c>false</c> otherwise.</returns>
		/// <param name="speakerRecognizerFileName">Speaker recognizer file name.</param>
		public bool LoadSpeakerRecognizer(string speakerRecognizerFileName)
		{
			return XCWrapperLibrary.jalbevioLoadSpeakerRecognizer(this.recognizer_, speakerRecognizerFileName);
		}

		/// <summary>
		/// Unloads the speaker recognizer.
		/// </summary>
		/// <returns><c>true</c>, if speaker recognizer was unloaded, <c>false</c> otherwise.</returns>
		public bool UnloadSpeakerRecognizer()
		{
			return XCWrapperLibrary.jalbevioUnloadSpeakerRecognizer(this.recognizer_);
		}

		/// <summary>
		/// Gets the operation mode.
		/// </summary>
		/// <value>The operation mode.</value>
		public OPERATION_MODE OperationMode
		{
			// The native int is cast to OPERATION_MODE. A value outside the named members still
			// comes through unchanged as a number.
			get{ return (OPERATION_MODE)XCWrapperLibrary.jalbevioGetOperationMode(this.recognizer_); }
		}

		/// <summary>
		/// Gets the operation mode.
		/// </summary>
		/// <returns>The operation mode.</returns>
		public OPERATION_MODE GetOperationMode()
		{
			return (OPERATION_MODE)XCWrapperLibrary.jalbevioGetOperationMode(this.recognizer_);
		}

		/// <summary>
		/// Sets the grammars.
		/// </summary>
		/// <returns><c>true</c>, if grammars was set, <c>false</c> otherwise.</returns>
		/// <param name="grammarFileNames">Grammar file names.</param>
		public bool SetGrammars(string grammarFileNames)
		{
			return XCWrapperLibrary.jalbevioSetGrammars(this.recognizer_, grammarFileNames);
		}

		/// <summary>
		/// Loads the grammar.
		/// </summary>
		/// <returns><c>true</c>, if grammar was loaded, <c>false</c> otherwise.</returns>
		/// <param name="grammarFileName">Grammar file name.</param>
		public bool LoadGrammar(string grammarFileName)
		{
			return XCWrapperLibrary.jalbevioLoadGrammar(this.recognizer_, grammarFileName);
		}

		/// <summary>
		/// Unloads the grammar.
		/// </summary>
		/// <returns><c>true</c>, if grammar was unloaded, <c>false</c> otherwise.</returns>
		/// <param name="grammarName">Grammar name.</param>
		public bool UnloadGrammar(string grammarName)
		{
			return XCWrapperLibrary.jalbevioUnloadGrammar(this.recognizer_, grammarName);
		}

		/// <summary>
		/// Enables the grammar.
		/// </summary>
		/// <returns><c>true</c>, if grammar was enabled, <c>false</c> otherwise.</returns>
		/// <param name="grammarName">Grammar name.</param>
		/// <param name="ruleName">Rule name.</param>
		/// <param name="enabled">true or false.</param>
		public bool EnableGrammar(string grammarName, string ruleName, bool enabled)
		{
			return XCWrapperLibrary.jalbevioEnableGrammar(this.recognizer_, grammarName, ruleName, enabled);
		}

		/// <summary>
		/// Lists the grammars.
		/// </summary>
		/// <returns>The grammars.</returns>
		public string ListGrammars()
		{
			// The grammar list is fetched into a buffer of 256 characters plus a terminator. If
			// the returned count is larger than 256, the call is repeated once with a buffer of
			// exactly that size. For example, a count of 300 leads to a second call with 301
			// characters.
			int bytes = 256;
			System.Text.StringBuilder buff = new System.Text.StringBuilder(bytes + 1);
			// The StringBuilder is passed as the native output buffer, and the length argument
			// includes the terminator slot.
			int count = XCWrapperLibrary.jalbevioListGrammars(this.recognizer_, buff, bytes + 1);
			if (count > bytes)
			{
				bytes = count;
				buff = new System.Text.StringBuilder(bytes + 1);
				count = XCWrapperLibrary.jalbevioListGrammars(this.recognizer_, buff, bytes + 1);
			}
			// The marshaller copies the text back up to the first NUL, so an empty list gives an
			// empty string.
			return buff.ToString();
		}

		/// <summary>
		/// Determines whether this instance has active grammars.
		/// </summary>
		/// <returns><c>true</c> if this instance has active grammars; otherwise, <c>false</c>.</returns>
		public bool HasActiveGrammars()
		{
			return XCWrapperLibrary.jalbevioHasActiveGrammars(this.recognizer_);
		}

		/// <summary>
		/// Gets the recognizer property.
		/// </summary>
		/// <returns>The recognizer property.</returns>
		/// <param name="propertyName">Property name.</param>
		/// <param name="recognizerFileName">Recognizer file name.</param>
		public string GetRecognizerProperty(string propertyName, string recognizerFileName)
		{
			return XCWrapperLibrary.jalbevioGetRecognizerProperty(this.recognizer_, propertyName, recognizerFileName);
		}

		/// <summary>
		/// Saves the profile.
		/// </summary>
		/// <returns><c>true</c>, if profile was saved, <c>false</c> otherwise.</returns>
		public bool SaveProfile()
		{
			return XCWrapperLibrary.jalbevioSaveProfile(this.recognizer_);
		}

		/// <summary>
		/// Resets the profile.
		/// </summary>
		/// <returns><c>true</c>, if profile was reset, <c>false</c> otherwise.</returns>
		public bool ResetProfile()
		{
			return XCWrapperLibrary.jalbevioResetProfile(this.recognizer_);
		}

		/// <summary>
		/// Removes the profile.
		/// </summary>
		/// <returns><c>true</c>, if profile was removed, <c>false</c> otherwise.</returns>
		public bool RemoveProfile()
		{
			return XCWrapperLibrary.jalbevioRemoveProfile(this.recognizer_);
		}

		/// <summary>
		/// Adapts the profile.
		/// </summary>
		/// <returns>The value returned by the engine.</returns>
		public int AdaptProfile()
		{
			return XCWrapperLibrary.jalbevioAdaptProfile(this.recognizer_);
		}

		/// <summary>
		/// Gets the profile adaptation time.
		/// </summary>
		/// <returns>The recommended profile adaptation time in number of hours.</returns>
		public int GetProfileAdaptationTime()
		{
			return XCWrapperLibrary.jalbevioGetProfileAdaptationTime(this.recognizer_);
		}

		/// <summary>
		/// Merges profile adaptation data.
		/// </summary>
		/// <returns>The value returned by the engine.</returns>
		/// <param name="count">Profile ids count.</param>
		/// <param name="profileIds">Profile identifiers (concatenated with ',').</param>
		public int MergeProfileAdaptationData(int count, string profileIds)
		{
			return XCWrapperLibrary.jalbevioMergeProfileAdaptationData(this.recognizer_, count, profileIds);
		}

		/// <summary>
		/// Clears the profile adaptation data.
		/// </summary>
		/// <returns><c>true</c>, if data was cleared, <c>false</c> otherwise.</returns>
		public bool ClearProfileAdaptationData()
		{
			// This returns the native result with no conversion.
			return (XCWrapperLibrary.jalbevioClearProfileAdaptationData(this.recognizer_));
		}

		/// <summary>
		/// Sets the profile data.
		/// </summary>
		/// <returns><c>true</c>, if profile data was set, <c>false</c> otherwise.</returns>
		/// <param name="profileData">Profile data.</param>
		public bool SetProfileData(string profileData)
		{
			return XCWrapperLibrary.jalbevioSetProfileData(this.recognizer_, profileData);
		}

		/// <summary>
		/// Gets the profile data.
		/// </summary>
		/// <returns>The profile data.</returns>
		public string GetProfileData()
		{
			return XCWrapperLibrary.jalbevioGetProfileData(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the profile path name.
		/// </summary>
		/// <value>The profile path name.</value>
		[Obsolete("This property is obsolete. Use SetProfilePathName instead.", false)]
		public string ProfilePathName
		{
			get{ return XCWrapperLibrary.jalbevioGetProfilePathName(this.recognizer_); }
			set
			{
				// A failed native set becomes a PropertyException. Its message contains the
				// accessor's method name, such as set_ProfilePathName, not the property name. The
				// other obsolete setters behave the same way.
				if (XCWrapperLibrary.jalbevioSetProfilePathName(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the profile path name.
		/// </summary>
		/// <returns><c>true</c>, if profile path name was set, <c>false</c> otherwise.</returns>
		/// <param name="profilePathName">Profile path name.</param>
		public bool SetProfilePathName(string profilePathName)
		{
			return XCWrapperLibrary.jalbevioSetProfilePathName(this.recognizer_, profilePathName);
		}

		/// <summary>
		/// Gets the profile path name.
		/// </summary>
		/// <returns>The profile path name.</returns>
		public string GetProfilePathName()
		{
			return XCWrapperLibrary.jalbevioGetProfilePathName(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the speed vs accuracy.
		/// </summary>
		/// <value>The speed vs accuracy.</value>
		[Obsolete("This property is obsolete. Use SetSpeedVsAccuracy instead.", false)]
		public float SpeedVsAccuracy
		{
			get{ return XCWrapperLibrary.jalbevioGetSpeedVsAccuracy(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetSpeedVsAccuracy(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the speed vs accuracy.
		/// </summary>
		/// <returns><c>true</c>, if speed vs accuracy was set, <c>false</c> otherwise.</returns>
		/// <param name="speedVsAccuracy">Speed vs accuracy.</param>
		public bool SetSpeedVsAccuracy(float speedVsAccuracy)
		{
			return XCWrapperLibrary.jalbevioSetSpeedVsAccuracy(this.recognizer_, speedVsAccuracy);
		}

		/// <summary>
		/// Gets the speed vs accuracy.
		/// </summary>
		/// <returns>The speed vs accuracy.</returns>
		public float GetSpeedVsAccuracy()
		{
			return XCWrapperLibrary.jalbevioGetSpeedVsAccuracy(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the confidence level.
		/// </summary>
		/// <value>The confidence level.</value>
		[Obsolete("This property is obsolete. Use SetConfidenceLevel instead.", false)]
		public float ConfidenceLevel
		{
			get{ return XCWrapperLibrary.jalbevioGetConfidenceLevel(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetConfidenceLevel(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the confidence level.
		/// </summary>
		/// <returns><c>true</c>, if confidence level was set, <c>false</c> otherwise.</returns>
		/// <param name="confidenceLevel">Confidence level.</param>
		public bool SetConfidenceLevel(float confidenceLevel)
		{
			return XCWrapperLibrary.jalbevioSetConfidenceLevel(this.recognizer_, confidenceLevel);
		}

		/// <summary>
		/// Gets the confidence level.
		/// </summary>
		/// <returns>The confidence level.</returns>
		public float GetConfidenceLevel()
		{
			return XCWrapperLibrary.jalbevioGetConfidenceLevel(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the adaptation confidence level.
		/// </summary>
		/// <value>The adaptation confidence level.</value>
		[Obsolete("This property is obsolete. Use SetAdaptationConfidenceLevel instead.", false)]
		public float AdaptationConfidenceLevel
		{
			get{ return XCWrapperLibrary.jalbevioGetAdaptationConfidenceLevel(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetAdaptationConfidenceLevel(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the adaptation confidence level.
		/// </summary>
		/// <returns><c>true</c>, if adaptation confidence level was set, <c>false</c> otherwise.</returns>
		/// <param name="adaptationConfidenceLevel">Adaptation confidence level.</param>
		public bool SetAdaptationConfidenceLevel(float adaptationConfidenceLevel)
		{
			return XCWrapperLibrary.jalbevioSetAdaptationConfidenceLevel(this.recognizer_, adaptationConfidenceLevel);
		}

		/// <summary>
		/// Gets the adaptation confidence level.
		/// </summary>
		/// <returns>The adaptation confidence level.</returns>
		public float GetAdaptationConfidenceLevel()
		{
			return XCWrapperLibrary.jalbevioGetAdaptationConfidenceLevel(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the complete timeout.
		/// </summary>
		/// <value>The complete timeout.</value>
		[Obsolete("This property is obsolete. Use SetCompleteTimeout instead.", false)]
		public int CompleteTimeout
		{
			get{ return XCWrapperLibrary.jalbevioGetCompleteTimeout(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetCompleteTimeout(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the complete timeout.
		/// </summary>
		/// <returns><c>true</c>, if complete timeout was set, <c>false</c> otherwise.</returns>
		/// <param name="completeTimeout">Complete timeout.</param>
		public bool SetCompleteTimeout(int completeTimeout)
		{
			return XCWrapperLibrary.jalbevioSetCompleteTimeout(this.recognizer_, completeTimeout);
		}

		/// <summary>
		/// Gets the complete timeout.
		/// </summary>
		/// <returns>The complete timeout.</returns>
		public int GetCompleteTimeout()
		{
			return XCWrapperLibrary.jalbevioGetCompleteTimeout(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the wildcard model penalty.
		/// </summary>
		/// <value>The wildcard model penalty.</value>
		[Obsolete("This property is obsolete. Use SetWildcardModelPenalty instead.", false)]
		public float WildcardModelPenalty
		{
			get{ return XCWrapperLibrary.jalbevioGetWildcardModelPenalty(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetWildcardModelPenalty(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the wildcard model penalty.
		/// </summary>
		/// <returns><c>true</c>, if wildcard model penalty was set, <c>false</c> otherwise.</returns>
		/// <param name="wildcardModelPenalty">Wildcard model penalty.</param>
		public bool SetWildcardModelPenalty(float wildcardModelPenalty)
		{
			return XCWrapperLibrary.jalbevioSetWildcardModelPenalty(this.recognizer_, wildcardModelPenalty);
		}

		/// <summary>
		/// Gets the wildcard model penalty.
		/// </summary>
		/// <returns>The wildcard model penalty.</returns>
		public float GetWildcardModelPenalty()
		{
			return XCWrapperLibrary.jalbevioGetWildcardModelPenalty(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the recall vs precision.
		/// </summary>
		/// <value>The recall vs precision.</value>
		[Obsolete("This property is obsolete. Use SetRecallVsPrecision instead.", false)]
		public float RecallVsPrecision
		{
			get{ return XCWrapperLibrary.jalbevioGetRecallVsPrecision(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetRecallVsPrecision(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the recall vs precision.
		/// </summary>
		/// <returns><c>true</c>, if recall vs precision was set, <c>false</c> otherwise.</returns>
		/// <param name="recallVsPrecision">Recall vs precision.</param>
		public bool SetRecallVsPrecision(float recallVsPrecision)
		{
			return XCWrapperLibrary.jalbevioSetRecallVsPrecision(this.recognizer_, recallVsPrecision);
		}

		/// <summary>
		/// Gets the recall vs precision.
		/// </summary>
		/// <returns>The recall vs precision.</returns>
		public float GetRecallVsPrecision()
		{
			return XCWrapperLibrary.jalbevioGetRecallVsPrecision(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the mode.
		/// </summary>
		/// <value>The mode.</value>
		[Obsolete("This property is obsolete. Use SetMode instead.", false)]
		public MODE Mode
		{
			get{ return XCWrapperLibrary.jalbevioGetMode(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetMode(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the mode.
		/// </summary>
		/// <returns><c>true</c>, if mode was set, <c>false</c> otherwise.</returns>
		/// <param name="mode">Mode.</param>
		public bool SetMode(MODE mode)
		{
			return XCWrapperLibrary.jalbevioSetMode(this.recognizer_, mode);
		}

		/// <summary>
		/// Gets the mode.
		/// </summary>
		/// <returns>The mode.</returns>
		public MODE GetMode()
		{
			return XCWrapperLibrary.jalbevioGetMode(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the result mode.
		/// </summary>
		/// <value>The result mode.</value>
		[Obsolete("This property is obsolete. Use SetResultMode instead.", false)]
		public RESULT_MODE ResultMode
		{
			get{ return XCWrapperLibrary.jalbevioGetResultMode(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetResultMode(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the result mode.
		/// </summary>
		/// <returns><c>true</c>, if result mode was set, <c>false</c> otherwise.</returns>
		/// <param name="resultMode">Result mode.</param>
		public bool SetResultMode(RESULT_MODE resultMode)
		{
			return XCWrapperLibrary.jalbevioSetResultMode(this.recognizer_, resultMode);
		}

		/// <summary>
		/// Gets the result mode.
		/// </summary>
		/// <returns>The result mode.</returns>
		public RESULT_MODE GetResultMode()
		{
			return XCWrapperLibrary.jalbevioGetResultMode(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the result updated interval.
		/// </summary>
		/// <value>The result updated interval.</value>
		[Obsolete("This property is obsolete. Use SetResultUpdatedInterval instead.", false)]
		public int ResultUpdatedInterval
		{
			get{ return XCWrapperLibrary.jalbevioGetResultUpdatedInterval(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetResultUpdatedInterval(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the result updated interval.
		/// </summary>
		/// <returns><c>true</c>, if result updated interval was set, <c>false</c> otherwise.</returns>
		/// <param name="resultUpdatedInterval">Result updated interval.</param>
		public bool SetResultUpdatedInterval(int resultUpdatedInterval)
		{
			return XCWrapperLibrary.jalbevioSetResultUpdatedInterval(this.recognizer_, resultUpdatedInterval);
		}

		/// <summary>
		/// Gets the result updated interval.
		/// </summary>
		/// <returns>The result updated interval.</returns>
		public int GetResultUpdatedInterval()
		{
			return XCWrapperLibrary.jalbevioGetResultUpdatedInterval(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the learning.
		/// </summary>
		/// <value>The learning.</value>
		[Obsolete("This property is obsolete. Use SetLearning instead.", false)]
		public int Learning
		{
			get{ return XCWrapperLibrary.jalbevioGetLearning(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetLearning(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the learning.
		/// </summary>
		/// <returns><c>true</c>, if learning was set, <c>false</c> otherwise.</returns>
		/// <param name="learning">Learning.</param>
		public bool SetLearning(int learning)
		{
			return XCWrapperLibrary.jalbevioSetLearning(this.recognizer_, learning);
		}

		/// <summary>
		/// Gets the learning.
		/// </summary>
		/// <returns>The learning.</returns>
		public int GetLearning()
		{
			return XCWrapperLibrary.jalbevioGetLearning(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the profile identifier.
		/// </summary>
		/// <value>The profile identifier.</value>
		[Obsolete("This property is obsolete. Use SetProfileId instead.", false)]
		public string ProfileId
		{
			get{ return XCWrapperLibrary.jalbevioGetProfileId(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetProfileId(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the profile identifier.
		/// </summary>
		/// <returns><c>true</c>, if profile identifier was set, <c>false</c> otherwise.</returns>
		/// <param name="profileId">Profile identifier.</param>
		public bool SetProfileId(string profileId)
		{
			return XCWrapperLibrary.jalbevioSetProfileId(this.recognizer_, profileId);
		}

		/// <summary>
		/// Gets the profile identifier.
		/// </summary>
		/// <returns>The profile identifier.</returns>
		public string GetProfileId()
		{
			return XCWrapperLibrary.jalbevioGetProfileId(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the profile words.
		/// </summary>
		/// <value>The profile words.</value>
		[Obsolete("This property is obsolete. Use SetProfileWords instead.", false)]
		public string ProfileWords
		{
			get{ return XCWrapperLibrary.jalbevioGetProfileWords(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetProfileWords(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the profile words.
		/// </summary>
		/// <returns><c>true</c>, if profile words was set, <c>false</c> otherwise.</returns>
		/// <param name="profileWords">Profile words.</param>
		public bool SetProfileWords(string profileWords)
		{
			return XCWrapperLibrary.jalbevioSetProfileWords(this.recognizer_, profileWords);
		}

		/// <summary>
		/// Gets the profile words.
		/// </summary>
		/// <returns>The profile words.</returns>
		public string GetProfileWords()
		{
			return XCWrapperLibrary.jalbevioGetProfileWords(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the textual context.
		/// </summary>
		/// <value>The textual context.</value>
		[Obsolete("This property is obsolete. Use SetTextualContext instead.", false)]
		public string TextualContext
		{
			get{ return XCWrapperLibrary.jalbevioGetTextualContext(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetTextualContext(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the textual context.
		/// </summary>
		/// <returns><c>true</c>, if textual context was set, <c>false</c> otherwise.</returns>
		/// <param name="textualContext">Textual context.</param>
		public bool SetTextualContext(string textualContext)
		{
			return XCWrapperLibrary.jalbevioSetTextualContext(this.recognizer_, textualContext);
		}

		/// <summary>
		/// Gets the textual context.
		/// </summary>
		/// <returns>The textual context.</returns>
		public string GetTextualContext()
		{
			return XCWrapperLibrary.jalbevioGetTextualContext(this.recognizer_);
		}

		/// <summary>
		/// Sets the keep filler token flag.
		/// </summary>
		/// <returns><c>true</c>, if keep filler token flag was set, <c>false</c> otherwise.</returns>
		/// <param name="keepFillerToken">KeepFillerToken flag.</param>
		public bool SetKeepFillerToken(int keepFillerToken)
		{
			return XCWrapperLibrary.jalbevioSetKeepFillerToken(recognizer_, keepFillerToken);
		}

		/// <summary>
		/// Gets the keep filler token flag.
		/// </summary>
		/// <returns>The keep filler token flag.</returns>
		public int GetKeepFillerToken()
		{
			return XCWrapperLibrary.jalbevioGetKeepFillerToken(recognizer_);
		}

		/// <summary>
		/// Gets or sets the unified filler token.
		/// </summary>
		/// <value>The unified filler token.</value>
		[Obsolete("This property is obsolete. Use SetUnifiedFillerToken instead.", false)]
		public string UnifiedFillerToken
		{
			get{ return XCWrapperLibrary.jalbevioGetUnifiedFillerToken(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetUnifiedFillerToken(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the unified filler token.
		/// </summary>
		/// <returns><c>true</c>, if unified filler token was set, <c>false</c> otherwise.</returns>
		/// <param name="unifiedFillerToken">Unified filler token.</param>
		[Obsolete("このAPI(jalbevioSetUnifiedFillerToken)はサポートされないことになりましたので、使用しないでください。", false)]
		public bool SetUnifiedFillerToken(string unifiedFillerToken)
		{
			return XCWrapperLibrary.jalbevioSetUnifiedFillerToken(this.recognizer_, unifiedFillerToken);
		}

		/// <summary>
		/// Gets the unified filler token.
		/// </summary>
		/// <returns>The unified filler token.</returns>
		[Obsolete("このAPI(jalbevioGetUnifiedFillerToken)はサポートされないことになりましたので、使用しないでください。", false)]
		public string GetUnifiedFillerToken()
		{
			return XCWrapperLibrary.jalbevioGetUnifiedFillerToken(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the filter properties.
		/// </summary>
		/// <value>The filter properties.</value>
		[Obsolete("This property is obsolete. Use SetFilterProperties instead.", false)]
		public string FilterProperties
		{
			get{ return XCWrapperLibrary.jalbevioGetFilterProperties(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetFilterProperties(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the filter properties.
		/// </summary>
		/// <returns><c>true</c>, if filter properties was set, <c>false</c> otherwise.</returns>
		/// <param name="filterProperties">Filter properties.</param>
		public bool SetFilterProperties(string filterProperties)
		{
			return XCWrapperLibrary.jalbevioSetFilterProperties(this.recognizer_, filterProperties);
		}

		/// <summary>
		/// Gets the filter properties.
		/// </summary>
		/// <returns>The filter properties.</returns>
		public string GetFilterProperties()
		{
			return XCWrapperLibrary.jalbevioGetFilterProperties(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the keep attribute.
		/// </summary>
		/// <value>The keep attribute.</value>
		[Obsolete("This property is obsolete. Use SetKeepAttribute instead.", false)]
		public bool KeepAttribute
		{
			get{ return XCWrapperLibrary.jalbevioGetKeepAttribute(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetKeepAttribute(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the keep attribute.
		/// </summary>
		/// <returns><c>true</c>, if keep attribute was set, <c>false</c> otherwise.</returns>
		/// <param name="keepAttribute">Keep attribute.</param>
		public bool SetKeepAttribute(bool keepAttribute)
		{
			return XCWrapperLibrary.jalbevioSetKeepAttribute(this.recognizer_, keepAttribute);
		}

		/// <summary>
		/// Gets the keep attribute.
		/// </summary>
		/// <returns>The keep attribute.</returns>
		public bool GetKeepAttribute()
		{
			return XCWrapperLibrary.jalbevioGetKeepAttribute(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the maximum decoding time.
		/// </summary>
		/// <value>The maximum decoding time.</value>
		[Obsolete("This property is obsolete. Use SetMaxDecodingTime instead.", false)]
		public int MaxDecodingTime
		{
			get{ return XCWrapperLibrary.jalbevioGetMaxDecodingTime(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetMaxDecodingTime(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the maximum decoding time.
		/// </summary>
		/// <returns><c>true</c>, if maximum decoding time was set, <c>false</c> otherwise.</returns>
		/// <param name="maxDecodingTime">Maximum decoding time.</param>
		public bool SetMaxDecodingTime(int maxDecodingTime)
		{
			return XCWrapperLibrary.jalbevioSetMaxDecodingTime(this.recognizer_, maxDecodingTime);
		}

		/// <summary>
		/// Gets the maximum decoding time.
		/// </summary>
		/// <returns>The maximum decoding time.</returns>
		public int GetMaxDecodingTime()
		{
			return XCWrapperLibrary.jalbevioGetMaxDecodingTime(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the maximum response time.
		/// </summary>
		/// <value>The maximum response time.</value>
		[Obsolete("This property is obsolete. Use SetMaxResponseTime instead.", false)]
		public int MaxResponseTime
		{
			get{ return XCWrapperLibrary.jalbevioGetMaxResponseTime(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetMaxResponseTime(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the maximum response time.
		/// </summary>
		/// <returns><c>true</c>, if maximum response time was set, <c>false</c> otherwise.</returns>
		/// <param name="maxResponseTime">Maximum response time.</param>
		public bool SetMaxResponseTime(int maxResponseTime)
		{
			return XCWrapperLibrary.jalbevioSetMaxResponseTime(this.recognizer_, maxResponseTime);
		}

		/// <summary>
		/// Gets the maximum response time.
		/// </summary>
		/// <returns>The maximum response time.</returns>
		public int GetMaxResponseTime()
		{
			return XCWrapperLibrary.jalbevioGetMaxResponseTime(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the maximum decoding rate.
		/// </summary>
		/// <value>The maximum decoding rate.</value>
		[Obsolete("This property is obsolete. Use SetMaxDecodingRate instead.", false)]
		public float MaxDecodingRate
		{
			get{ return XCWrapperLibrary.jalbevioGetMaxDecodingRate(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetMaxDecodingRate(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the maximum decoding rate.
		/// </summary>
		/// <returns><c>true</c>, if maximum decoding rate was set, <c>false</c> otherwise.</returns>
		/// <param name="maxDecodingRate">Maximum decoding rate.</param>
		public bool SetMaxDecodingRate(float maxDecodingRate)
		{
			return XCWrapperLibrary.jalbevioSetMaxDecodingRate(this.recognizer_, maxDecodingRate);
		}

		/// <summary>
		/// Gets the maximum decoding rate.
		/// </summary>
		/// <returns>The maximum decoding rate.</returns>
		public float GetMaxDecodingRate()
		{
			return XCWrapperLibrary.jalbevioGetMaxDecodingRate(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the target response time.
		/// </summary>
		/// <value>The target response time.</value>
		[Obsolete("This property is obsolete. Use SetTargetResponseTime instead.", false)]
		public int TargetResponseTime
		{
			get{ return XCWrapperLibrary.jalbevioGetTargetResponseTime(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetTargetResponseTime(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the target response time.
		/// </summary>
		/// <returns><c>true</c>, if target response time was set, <c>false</c> otherwise.</returns>
		/// <param name="targetResponseTime">Target response time.</param>
		public bool SetTargetResponseTime(int targetResponseTime)
		{
			return XCWrapperLibrary.jalbevioSetTargetResponseTime(this.recognizer_, targetResponseTime);
		}

		/// <summary>
		/// Gets the target response time.
		/// </summary>
		/// <returns>The target response time.</returns>
		public int GetTargetResponseTime()
		{
			return XCWrapperLibrary.jalbevioGetTargetResponseTime(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the target decoding rate.
		/// </summary>
		/// <value>The target decoding rate.</value>
		[Obsolete("This property is obsolete. Use SetTargetDecodingRate instead.", false)]
		public float TargetDecodingRate
		{
			get{ return XCWrapperLibrary.jalbevioGetTargetDecodingRate(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetTargetDecodingRate(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the target decoding rate.
		/// </summary>
		/// <returns><c>true</c>, if target decoding rate was set, <c>false</c> otherwise.</returns>
		/// <param name="targetDecodingRate">Target decoding rate.</param>
		public bool SetTargetDecodingRate(float targetDecodingRate)
		{
			return XCWrapperLibrary.jalbevioSetTargetDecodingRate(this.recognizer_, targetDecodingRate);
		}

		/// <summary>
		/// Gets the target decoding rate.
		/// </summary>
		/// <returns>The target decoding rate.</returns>
		public float GetTargetDecodingRate()
		{
			return XCWrapperLibrary.jalbevioGetTargetDecodingRate(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the audio log path name.
		/// </summary>
		/// <value>The audio log path name.</value>
		[Obsolete("This property is obsolete. Use SetAudioLogPathName instead.", false)]
		public string AudioLogPathName
		{
			get{ return XCWrapperLibrary.jalbevioGetAudioLogPathName(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetAudioLogPathName(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the audio log path name.
		/// </summary>
		/// <returns><c>true</c>, if audio log path name was set, <c>false</c> otherwise.</returns>
		/// <param name="audioLogPathName">Audio log path name.</param>
		public bool SetAudioLogPathName(string audioLogPathName)
		{
			return XCWrapperLibrary.jalbevioSetAudioLogPathName(this.recognizer_, audioLogPathName);
		}

		/// <summary>
		/// Gets the audio log path name.
		/// </summary>
		/// <returns>The audio log path name.</returns>
		public string GetAudioLogPathName()
		{
			return XCWrapperLibrary.jalbevioGetAudioLogPathName(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the audio log file name.
		/// </summary>
		/// <value>The audio log file name.</value>
		[Obsolete("This property is obsolete. Use SetAudioLogFileName instead.", false)]
		public string AudioLogFileName
		{
			get{ return XCWrapperLibrary.jalbevioGetAudioLogFileName(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetAudioLogFileName(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the audio log file name.
		/// </summary>
		/// <returns><c>true</c>, if audio log file name was set, <c>false</c> otherwise.</returns>
		/// <param name="audioLogFileName">Audio log file name.</param>
		public bool SetAudioLogFileName(string audioLogFileName)
		{
			return XCWrapperLibrary.jalbevioSetAudioLogFileName(this.recognizer_, audioLogFileName);
		}

		/// <summary>
		/// Gets the audio log file name.
		/// </summary>
		/// <returns>The audio log file name.</returns>
		public string GetAudioLogFileName()
		{
			return XCWrapperLibrary.jalbevioGetAudioLogFileName(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the audio log format.
		/// </summary>
		/// <value>The audio log format.</value>
		[Obsolete("This property is obsolete. Use SetAudioLogFormat instead.", false)]
		public AUDIO_LOG_FORMAT AudioLogFormat
		{
			get{ return XCWrapperLibrary.jalbevioGetAudioLogFormat(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetAudioLogFormat(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the audio log format.
		/// </summary>
		/// <returns><c>true</c>, if audio log format was set, <c>false</c> otherwise.</returns>
		/// <param name="audioLogFormat">Audio log format.</param>
		public bool SetAudioLogFormat(AUDIO_LOG_FORMAT audioLogFormat)
		{
			return XCWrapperLibrary.jalbevioSetAudioLogFormat(this.recognizer_, audioLogFormat);
		}

		/// <summary>
		/// Gets the audio log format.
		/// </summary>
		/// <returns>The audio log format.</returns>
		public AUDIO_LOG_FORMAT GetAudioLogFormat()
		{
			return XCWrapperLibrary.jalbevioGetAudioLogFormat(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the recording audio log path name.
		/// </summary>
		/// <value>The recording audio log path name.</value>
		[Obsolete("This property is obsolete. Use SetRecordingAudioLogPathName instead.", false)]
		public string RecordingAudioLogPathName
		{
			get{ return XCWrapperLibrary.jalbevioGetRecordingAudioLogPathName(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetRecordingAudioLogPathName(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the recording audio log path name.
		/// </summary>
		/// <returns><c>true</c>, if recording audio log path name was set, <c>false</c> otherwise.</returns>
		/// <param name="recordingAudioLogPathName">Recording audio log path name.</param>
		public bool SetRecordingAudioLogPathName(string recordingAudioLogPathName)
		{
			return XCWrapperLibrary.jalbevioSetRecordingAudioLogPathName(this.recognizer_, recordingAudioLogPathName);
		}

		/// <summary>
		/// Gets the recording audio log path name.
		/// </summary>
		/// <returns>The recording audio log path name.</returns>
		public string GetRecordingAudioLogPathName()
		{
			return XCWrapperLibrary.jalbevioGetRecordingAudioLogPathName(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the recording audio log file name.
		/// </summary>
		/// <value>The recording audio log file name.</value>
		[Obsolete("This property is obsolete. Use SetRecordingAudioLogFileName instead.", false)]
		public string RecordingAudioLogFileName
		{
			get{ return XCWrapperLibrary.jalbevioGetRecordingAudioLogFileName(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetRecordingAudioLogFileName(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the recording audio log file name.
		/// </summary>
		/// <returns><c>true</c>, if recording audio log file name was set, <c>false</c> otherwise.</returns>
		/// <param name="audioLogFileName">Recording audio log file name.</param>
		public bool SetRecordingAudioLogFileName(string audioLogFileName)
		{
			return XCWrapperLibrary.jalbevioSetRecordingAudioLogFileName(this.recognizer_, audioLogFileName);
		}

		/// <summary>
		/// Gets the recording audio log file name.
		/// </summary>
		/// <returns>The recording audio log file name.</returns>
		public string GetRecordingAudioLogFileName()
		{
			return XCWrapperLibrary.jalbevioGetRecordingAudioLogFileName(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the recording audio log format.
		/// </summary>
		/// <value>The recording audio log format.</value>
		[Obsolete("This property is obsolete. Use SetRecordingAudioLogFormat instead.", false)]
		public AUDIO_LOG_FORMAT RecordingAudioLogFormat
		{
			get{ return XCWrapperLibrary.jalbevioGetRecordingAudioLogFormat(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetRecordingAudioLogFormat(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the recording audio log format.
		/// </summary>
		/// <returns><c>true</c>, if recording audio log format was set, <c>false</c> otherwise.</returns>
		/// <param name="recordingAudioLogFormat">Recording audio log format.</param>
		public bool SetRecordingAudioLogFormat(AUDIO_LOG_FORMAT recordingAudioLogFormat)
		{
			return XCWrapperLibrary.jalbevioSetRecordingAudioLogFormat(this.recognizer_, recordingAudioLogFormat);
		}

		/// <summary>
		/// Gets the recording audio log format.
		/// </summary>
		/// <returns>The recording audio log format.</returns>
		public AUDIO_LOG_FORMAT GetRecordingAudioLogFormat()
		{
			return XCWrapperLibrary.jalbevioGetRecordingAudioLogFormat(this.recognizer_);
		}

		/// <summary>
		/// Sets the recording audio log file info.
		/// </summary>
		/// <returns><c>true</c>, if recording audio log file info was set, <c>false</c> otherwise.</returns>
		/// <param name="recordingAudioLogFileInfo">Recording audio log file info.</param>
		/// <param name="options">Options.</param>
		public bool SetRecordingAudioLogFileInfo(string recordingAudioLogFileInfo, int options)
		{
			return XCWrapperLibrary.jalbevioSetRecordingAudioLogFileInfo(this.recognizer_, recordingAudioLogFileInfo, options);
		}

		/// <summary>
		/// Gets the recording audio log file info.
		/// </summary>
		/// <returns>The recording audio log file info.</returns>
		/// <param name="options">Options.</param>
		public string GetRecordingAudioLogFileInfo(out int options)
		{
			// An out parameter must be assigned before it is passed by reference to the native
			// call, so it starts at zero.
			options = 0;
			return XCWrapperLibrary.jalbevioGetRecordingAudioLogFileInfo(this.recognizer_, ref options);
		}

		/// <summary>
		/// Gets or sets the samples per sec.
		/// </summary>
		/// <value>The samples per sec.</value>
		[Obsolete("This property is obsolete. Use SetSamplesPerSec instead.", false)]
		public int SamplesPerSec
		{
			get{ return XCWrapperLibrary.jalbevioGetSamplesPerSec(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetSamplesPerSec(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the samples per sec.
		/// </summary>
		/// <returns><c>true</c>, if samples per sec was set, <c>false</c> otherwise.</returns>
		/// <param name="samplesPerSec">Samples per sec.</param>
		public bool SetSamplesPerSec(int samplesPerSec)
		{
			return XCWrapperLibrary.jalbevioSetSamplesPerSec(this.recognizer_, samplesPerSec);
		}

		/// <summary>
		/// Gets the samples per sec.
		/// </summary>
		/// <returns>The samples per sec.</returns>
		public int GetSamplesPerSec()
		{
			return XCWrapperLibrary.jalbevioGetSamplesPerSec(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the device identifier.
		/// </summary>
		/// <value>The device identifier.</value>
		[Obsolete("This property is obsolete. Use SetDeviceId instead.", false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public int DeviceId
		{
			// The id is read with an empty device name.
			get{ return XCWrapperLibrary.jalbevioGetDeviceId(this.recognizer_, ""); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetDeviceId(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the device identifier.
		/// </summary>
		/// <returns><c>true</c>, if device identifier was set, <c>false</c> otherwise.</returns>
		/// <param name="deviceId">Device identifier.</param>
		public bool SetDeviceId(int deviceId)
		{
			return XCWrapperLibrary.jalbevioSetDeviceId(this.recognizer_, deviceId);
		}

		/// <summary>
		/// Gets the device identifier.
		/// </summary>
		/// <returns>The device identifier.</returns>
		/// <param name="deviceName">Device name.</param>
		public int GetDeviceId(string deviceName)
		{
			return XCWrapperLibrary.jalbevioGetDeviceId(this.recognizer_, deviceName);
		}

		/// <summary>
		/// Gets or sets the name of the device.
		/// </summary>
		/// <value>The name of the device.</value>
		[Obsolete("This property is obsolete. Use SetDeviceName instead.", false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string DeviceName
		{
			// The name lookup uses the id that DeviceId reports, which itself is read by passing
			// an empty device name.
			get{ return XCWrapperLibrary.jalbevioGetDeviceName(this.recognizer_, DeviceId); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetDeviceName(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the name of the device.
		/// </summary>
		/// <returns><c>true</c>, if device name was set, <c>false</c> otherwise.</returns>
		/// <param name="deviceName">Device name.</param>
		public bool SetDeviceName(string deviceName)
		{
			return XCWrapperLibrary.jalbevioSetDeviceName(this.recognizer_, deviceName);
		}

		/// <summary>
		/// Gets the name of the device.
		/// </summary>
		/// <returns>The device name.</returns>
		/// <param name="deviceId">Device identifier.</param>
		public string GetDeviceName(int deviceId)
		{
			return XCWrapperLibrary.jalbevioGetDeviceName(this.recognizer_, deviceId);
		}

		/// <summary>
		/// Sets the device info.
		/// </summary>
		/// <returns><c>true</c>, if device info was set, <c>false</c> otherwise.</returns>
		/// <param name="type">Type.</param>
		/// <param name="value">Value.</param>
		public bool SetDeviceInfo(int type, int value)
		{
			return XCWrapperLibrary.jalbevioSetDeviceInfo(this.recognizer_, type, value);
		}

		/// <summary>
		/// Gets the device info.
		/// </summary>
		/// <returns>The device info.</returns>
		/// <param name="type">Type.</param>
		public int GetDeviceInfo(int type)
		{
			return XCWrapperLibrary.jalbevioGetDeviceInfo(this.recognizer_, type);
		}

		/// <summary>
		/// Gets or sets the properties.
		/// </summary>
		/// <value>The properties.</value>
		[Obsolete("This property is obsolete. Use SetProperties instead.", false)]
		public string Properties
		{
			get{ return XCWrapperLibrary.jalbevioGetProperties(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetProperties(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the properties.
		/// </summary>
		/// <returns><c>true</c>, if properties was set, <c>false</c> otherwise.</returns>
		/// <param name="properties">Properties.</param>
		public bool SetProperties(string properties)
		{
			return XCWrapperLibrary.jalbevioSetProperties(this.recognizer_, properties);
		}

		/// <summary>
		/// Gets the properties.
		/// </summary>
		/// <returns>The properties.</returns>
		public string GetProperties()
		{
			return XCWrapperLibrary.jalbevioGetProperties(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the server properties.
		/// </summary>
		/// <value>The server properties.</value>
		[Obsolete("This property is obsolete. Use SetSeverProperties instead.", false)]
		public string ServerProperties
		{
			get{ return XCWrapperLibrary.jalbevioGetServerProperties(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetServerProperties(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the server properties.
		/// </summary>
		/// <returns><c>true</c>, if server properties was set, <c>false</c> otherwise.</returns>
		/// <param name="serverProperties">Server properties.</param>
		public bool SetServerProperties(string serverProperties)
		{
			return XCWrapperLibrary.jalbevioSetServerProperties(this.recognizer_, serverProperties);
		}

		/// <summary>
		/// Gets the server properties.
		/// </summary>
		/// <returns>The server properties.</returns>
		public string GetServerProperties()
		{
			return XCWrapperLibrary.jalbevioGetServerProperties(this.recognizer_);
		}

		/// <summary>
		/// Sets the license data.
		/// </summary>
		/// <returns>The license data.</returns>
		/// <param name="serviceId">Service identifier.</param>
		/// <param name="servicePassword">Service password.</param>
		/// <param name="licenseData">License data.</param>
		/// <param name="serverURL">Server URL.</param>
		public string SetLicenseData(string serviceId, string servicePassword, string licenseData, string serverURL)
		{
			return XCWrapperLibrary.jalbevioSetLicenseData(this.recognizer_, serviceId, servicePassword, licenseData, serverURL);
		}

		/// <summary>
		/// Gets or sets the type of the segmenter.
		/// </summary>
		/// <value>The type of the segmenter.</value>
		[Obsolete("This property is obsolete. Use SetSegmenterType instead.", false)]
		public string SegmenterType
		{
			get{ return XCWrapperLibrary.jalbevioGetSegmenterType(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetSegmenterType(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the type of the segmenter.
		/// </summary>
		/// <returns><c>true</c>, if segmenter type was set, <c>false</c> otherwise.</returns>
		/// <param name="segmenterType">Segmenter type.</param>
		public bool SetSegmenterType(string segmenterType)
		{
			return XCWrapperLibrary.jalbevioSetSegmenterType(this.recognizer_, segmenterType);
		}

		/// <summary>
		/// Gets the type of the segmenter.
		/// </summary>
		/// <returns>The segmenter type.</returns>
		public string GetSegmenterType()
		{
			return XCWrapperLibrary.jalbevioGetSegmenterType(this.recognizer_);
		}

		/// <summary>
		/// Gets or sets the segmenter properties.
		/// </summary>
		/// <value>The segmenter properties.</value>
		[Obsolete("This property is obsolete. Use SetSegmenterProperties instead.", false)]
		public string SegmenterProperties
		{
			get{ return XCWrapperLibrary.jalbevioGetSegmenterProperties(this.recognizer_); }
			set
			{
				if (XCWrapperLibrary.jalbevioSetSegmenterProperties(this.recognizer_, value) == false)
				{
					throw new PropertyException("プロパティ[" + System.Reflection.MethodBase.GetCurrentMethod().Name + "の設定に失敗しました。");
				}
			}
		}

		/// <summary>
		/// Sets the segmenter properties.
		/// </summary>
		/// <returns><c>true</c>, if segmenter properties was set, <c>false</c> otherwise.</returns>
		/// <param name="segmenterProperties">Segmenter properties.</param>
		public bool SetSegmenterProperties(string segmenterProperties)
		{
			return XCWrapperLibrary.jalbevioSetSegmenterProperties(this.recognizer_, segmenterProperties);
		}

		/// <summary>
		/// Gets the segmenter properties.
		/// </summary>
		/// <returns>The segmenter properties.</returns>
		public string GetSegmenterProperties()
		{
			return XCWrapperLibrary.jalbevioGetSegmenterProperties(this.recognizer_);
		}

		/// <summary>
		/// Updates the segmenter properties.
		/// </summary>
		/// <returns>The segmenter properties.</returns>
		/// <param name="utteranceData">Utterance data.</param>
		/// <param name="utteranceDataByteCount">Utterance data byte count.</param>
		public int UpdateSegmenterProperties(Byte[] utteranceData, int utteranceDataByteCount)
		{
			return XCWrapperLibrary.jalbevioUpdateSegmenterProperties(this.recognizer_, utteranceData, utteranceDataByteCount);
		}

		/// <summary>
		/// Resume this instance.
		/// </summary>
		public bool Resume()
		{
			return XCWrapperLibrary.jalbevioResume(this.recognizer_);
		}

		/// <summary>
		/// Pause the specified cancel and blocking.
		/// </summary>
		/// <param name="cancel">If set to <c>true</c> cancel.</param>
		/// <param name="blocking">If set to <c>true</c> blocking.</param>
		public bool Pause(bool cancel, bool blocking)
		{
			return XCWrapperLibrary.jalbevioPause(this.recognizer_, cancel, blocking);
		}

		/// <summary>
		/// Feeds the data resume.
		/// </summary>
		/// <param name="viaSegmenter">If set to <c>true</c> via segmenter.</param>
		/// <param name="audioFormat">Audio format.</param>
		/// <param name="channels">Channels.</param>
		public bool FeedDataResume(bool viaSegmenter, AUDIO_FORMAT audioFormat, int channels)
		{
			// The enum is passed as its plain integer value. SPEEX and AutoDetection both equal 7,
			// so they reach the engine as the same value.
			return XCWrapperLibrary.jalbevioFeedDataResume(this.recognizer_, viaSegmenter, (int)audioFormat, channels);
		}

		/// <summary>
		/// Feed the specified utteranceData and utteranceDataByteCount.
		/// </summary>
		/// <param name="utteranceData">Utterance data.</param>
		/// <param name="utteranceDataByteCount">Utterance data byte count.</param>
		public bool FeedData(Byte[] utteranceData, int utteranceDataByteCount)
		{
			return XCWrapperLibrary.jalbevioFeedData(this.recognizer_, utteranceData, utteranceDataByteCount);
		}

		/// <summary>
		/// Feeds the data pause.
		/// </summary>
		/// <param name="cancel">If set to <c>true</c> cancel.</param>
		/// <param name="blocking">If set to <c>true</c> blocking.</param>
		public bool FeedDataPause(bool cancel, bool blocking)
		{
			return XCWrapperLibrary.jalbevioFeedDataPause(this.recognizer_, cancel, blocking);
		}

		/// <summary>
		/// Determines whether recognizing.
		/// </summary>
		/// <returns><c>true</c> if this instance is recognizing; otherwise, <c>false</c>.</returns>
		public bool IsRecognizing()
		{
			return XCWrapperLibrary.jalbevioIsRecognizing(this.recognizer_);
		}

		/// <summary>
		/// Determines whether this instance is active.
		/// </summary>
		/// <returns><c>true</c> if this instance is active; otherwise, <c>false</c>.</returns>
		public bool IsActive()
		{
			return XCWrapperLibrary.jalbevioIsActive(this.recognizer_);
		}

		/// <summary>
		/// Gets the buffered data byte count.
		/// </summary>
		/// <returns>The buffered data byte count.</returns>
		public int GetBufferedDataByteCount()
		{
			return XCWrapperLibrary.jalbevioGetBufferedDataByteCount(this.recognizer_);
		}

		/// <summary>
		/// Gets the buffered utterance count.
		/// </summary>
		/// <returns>The buffered utterance count.</returns>
		public int GetBufferedUtteranceCount()
		{
			return XCWrapperLibrary.jalbevioGetBufferedUtteranceCount(this.recognizer_);
		}

		/// <summary>
		/// Gets the name of the segmented audio log.
		/// </summary>
		/// <value>The segmented audio log file name.</value>
		public string SegmentedAudioLogFileName
		{
			get { return XCWrapperLibrary.jalbevioGetSegmentedAudioLogFileName(this.recognizer_);}
		}

		/// <summary>
		/// Gets the name of the segmented audio log.
		/// </summary>
		/// <returns>The segmented audio log file name.</returns>
		public string GetSegmentedAudioLogFileName()
		{
			return XCWrapperLibrary.jalbevioGetSegmentedAudioLogFileName(this.recognizer_);
		}

		/// <summary>
		/// Gets the segmented audio sample count.
		/// </summary>
		/// <returns>The segmented audio sample count.</returns>
		public long GetSegmentedAudioSampleCount()
		{
			return XCWrapperLibrary.jalbevioGetSegmentedAudioSampleCount(this.recognizer_);
		}

		/// <summary>
		/// Gets the name of the recorded audio log.
		/// </summary>
		/// <value>The recorded audio log file name.</value>
		public string RecordedAudioLogFileName
		{
			get { return XCWrapperLibrary.jalbevioGetRecordedAudioLogFileName(this.recognizer_);}
		}

		/// <summary>
		/// Gets the name of the recorded audio log.
		/// </summary>
		/// <returns>The recorded audio log file name.</returns>
		public string GetRecordedAudioLogFileName()
		{
			return XCWrapperLibrary.jalbevioGetRecordedAudioLogFileName(this.recognizer_);
		}

		/// <summary>
		/// Gets the recorded audio log format.
		/// </summary>
		/// <returns>The recorded audio log format.</returns>
		public AUDIO_LOG_FORMAT GetRecordedAudioLogFormat()
		{
			return XCWrapperLibrary.jalbevioGetRecordedAudioLogFormat(this.recognizer_);
		}

		/// <summary>
		/// Gets the recorded audio log format.
		/// </summary>
		/// <returns>The recorded audio log format.</returns>
		public string GetRecordedAudioLogFormatString()
		{
			return XCWrapperLibrary.jalbevioGetRecordedAudioLogFormatString(this.recognizer_);
		}

		/// <summary>
		/// Gets the recorded audio sample count.
		/// </summary>
		/// <returns>The recorded audio sample count.</returns>
		public long GetRecordedAudioSampleCount()
		{
			return XCWrapperLibrary.jalbevioGetRecordedAudioSampleCount(this.recognizer_);
		}

		/// <summary>
		/// Gets the volume.
		/// </summary>
		/// <returns>The volume.</returns>
		public int GetVolume()
		{
			return XCWrapperLibrary.jalbevioGetVolume(this.recognizer_);
		}

		/// <summary>
		/// Gets the S/N.
		/// </summary>
		/// <returns>The S/N.</returns>
		/// <param name="mode">Mode.</param>
		public int GetSNR(int mode)
		{
			return XCWrapperLibrary.jalbevioGetSNR(this.recognizer_, mode);
		}

		/// <summary>
		/// Gets the threshold.
		/// </summary>
		/// <value>The threshold.</value>
		public int Threshold
		{
			get{ return XCWrapperLibrary.jalbevioGetThreshold(this.recognizer_); }
		}

		/// <summary>
		/// Gets the threshold.
		/// </summary>
		/// <returns>The threshold.</returns>
		public int GetThreshold()
		{
			return XCWrapperLibrary.jalbevioGetThreshold(this.recognizer_);
		}

		/// <summary>
		/// Gets the extended result data.
		/// </summary>
		/// <returns>The extended result data.</returns>
		/// <param name="type">Type.</param>
		public string GetExtendedResultData(int type)
		{
			return XCWrapperLibrary.jalbevioGetExtendedResultData(this.recognizer_, type);
		}

		/// <summary>
		/// Gets the lid scores.
		/// </summary>
		/// <returns>The lid scores.</returns>
		/// <param name="languages">Languages.</param>
		/// <param name="scores">Scores.</param>
		public int GetLidScores(int[] languages, float[] scores)
		{
			// A null array counts as length zero.
			int languageCount = (languages == null ? 0 : languages.Length);
			int scoreCount = (scores == null ? 0 : scores.Length);
			// If either array is empty, the engine is called with count zero and no buffers. Its
			// return value is then passed straight back.
			if (languageCount == 0 || scoreCount == 0)
			{
				// The return value of the empty-input call is passed through unchanged.
				return XCWrapperLibrary.jalbevioGetLidScores(this.recognizer_, 0, null, null);
			}
			// Only the shorter of the two arrays' lengths is handed to the engine, so it never
			// writes past either array. For example, 5 languages and 3 scores gives a count of 3.
			int count = (languageCount < scoreCount ? languageCount : scoreCount);
			return XCWrapperLibrary.jalbevioGetLidScores(this.recognizer_, count, languages, scores);
		}

		/// <summary>
		/// Gets the lid scores.
		/// </summary>
		/// <returns>The lid scores.</returns>
		/// <param name="languages">Languages.</param>
		/// <param name="scores">Scores.</param>
		public int GetLidScores(string[] languages, float[] scores)
		{
			int languageCount = (languages == null ? 0 : languages.Length);
			int scoreCount = (scores == null ? 0 : scores.Length);
			if (languageCount == 0 || scoreCount == 0)
			{
				return XCWrapperLibrary.jalbevioGetLidScores(this.recognizer_, 0, null, null);
			}
			int count = (languageCount < scoreCount ? languageCount : scoreCount);
			// The engine reports each language as an int, so a scratch int array of the same count
			// receives them before they are converted to strings.
			int[] _languages = new int[count];
			int matchedCount = XCWrapperLibrary.jalbevioGetLidScores(this.recognizer_, count, _languages, scores);

			// Only the first matchedCount entries are converted, and later slots of the caller's
			// array are left untouched. A negative return converts nothing.
			for (int index = 0; index < matchedCount; ++index)
			{
				// Each int holds up to four ASCII character codes. BitConverter gives them in
				// machine byte order, and trailing zero bytes are dropped, so shorter codes come
				// out without padding.
				Byte[] bytes = BitConverter.GetBytes(_languages[index]);
				languages[index] = System.Text.Encoding.ASCII.GetString(bytes).TrimEnd('\0');
			}

			return matchedCount;
		}

		/// <summary>
		/// Deletes the audio log files.
		/// </summary>
		/// <returns>The audio log files.</returns>
		/// <param name="days">Days.</param>
		/// <param name="sizeMegaBytes">Size mega bytes.</param>
		public int DeleteAudioLogFiles(int days, int sizeMegaBytes)
		{
			return XCWrapperLibrary.jalbevioDeleteAudioLogFiles(this.recognizer_, days, sizeMegaBytes);
		}

		/// <summary>
		/// Deletes the recording audio log files.
		/// </summary>
		/// <returns>The recording audio log files.</returns>
		/// <param name="days">Days.</param>
		/// <param name="sizeMegaBytes">Size mega bytes.</param>
		public int DeleteRecordingAudioLogFiles(int days, int sizeMegaBytes)
		{
			return XCWrapperLibrary.jalbevioDeleteRecordingAudioLogFiles(this.recognizer_, days, sizeMegaBytes);
		}

		/// <summary>
		/// Gets the last error message.
		/// </summary>
		/// <returns>The last error message.</returns>
		public string GetLastErrorMessage()
		{
			return XCWrapperLibrary.jalbevioGetLastErrorMessage(this.recognizer_);
		}

		/// <summary>
		/// Gets the last error code.
		/// </summary>
		/// <returns>The last error code.</returns>
		public int GetLastErrorCode()
		{
			return XCWrapperLibrary.jalbevioGetLastErrorCode(this.recognizer_);
		}

		/// <summary>
		/// Decode this instance.
		/// </summary>
		public bool Decode()
		{
			return XCWrapperLibrary.jalbevioDecode(this.recognizer_);
		}

		/// <summary>
		/// Cancels the recognizing.
		/// </summary>
		public bool CancelRecognizing()
		{
			return XCWrapperLibrary.jalbevioCancelRecognizing(this.recognizer_);
		}

		/// <summary>
		/// Enroll the specified enrollMode.
		/// </summary>
		/// <param name="enrollMode">Enroll mode.</param>
		public bool Enroll(ENROLL_MODE enrollMode)
		{
			return XCWrapperLibrary.jalbevioEnroll(this.recognizer_, enrollMode);
		}

		/// <summary>
		/// Enroll the specified enrollMode and timetag.
		/// </summary>
		/// <param name="enrollMode">Enroll mode.</param>
		/// <param name="timetag">Timetag.</param>
		public bool Enroll(ENROLL_MODE enrollMode, string timetag)
		{
			return XCWrapperLibrary.jalbevioEnrollWithTimeTags(this.recognizer_, enrollMode, timetag);
		}

		/// <summary>
		/// Verify the specified score and rawScore.
		/// </summary>
		/// <param name="score">Score.</param>
		/// <param name="rawScore">Raw score.</param>
		public bool Verify(ref float score, ref float rawScore)
		{
			return XCWrapperLibrary.jalbevioVerify(this.recognizer_, ref score, ref rawScore);
		}

		/// <summary>
		/// Verify the specified score, rawScore and timetag.
		/// </summary>
		/// <param name="score">Score.</param>
		/// <param name="rawScore">Raw score.</param>
		/// <param name="timetag">Timetag.</param>
		public bool Verify(ref float score, ref float rawScore, string timetag)
		{
			return XCWrapperLibrary.jalbevioVerifyWithTimeTags(this.recognizer_, ref score, ref rawScore, timetag);
		}

		/// <summary>
		/// Verifies the profiles.
		/// </summary>
		/// <returns><c>true</c>, if profiles was verifyed, <c>false</c> otherwise.</returns>
		/// <param name="count">Profile ids count.</param>
		/// <param name="profileIds">Profile identifiers.</param>
		/// <param name="scores">Scores.</param>
		/// <param name="rawScores">Raw scores.</param>
		public bool VerifyProfiles(int count, string[] profileIds, float[] scores, float[] rawScores)
		{
			// The buffer holds one native pointer per id, for example 3 ids times 8 bytes is 24
			// bytes in a 64-bit process. Count must not exceed profileIds.Length, or indexing the
			// array throws.
			IntPtr _profileIds = Marshal.AllocHGlobal(count * Marshal.SizeOf(typeof(IntPtr)));
			for(int i = 0; i < count; ++i)
			{
				// Each id is copied into its own unmanaged UTF-16 string, and the native side
				// receives an array of these pointers.
				Marshal.WriteIntPtr(_profileIds, i * Marshal.SizeOf(typeof(IntPtr)), Marshal.StringToHGlobalUni(profileIds[i]));
			}
			bool result = XCWrapperLibrary.jalbevioVerifyProfiles(this.recognizer_, count, _profileIds, scores, rawScores);
			// Every string is freed after the native call returns, so the engine must not keep
			// these pointers beyond the call.
			for(int i = 0; i < count; ++i)
			{
				Marshal.FreeHGlobal(Marshal.ReadIntPtr(_profileIds, i * Marshal.SizeOf(typeof(IntPtr))));
			}
			// The pointer array itself is freed only after the strings it points to have been
			// freed.
			Marshal.FreeHGlobal(_profileIds);
			return result;
		}

		/// <summary>
		/// verifyProfilesWithTimeTags.
		/// </summary>
		/// <returns><c>true</c>, if profiles was verifyed, <c>false</c> otherwise.</returns>
		/// <param name="count">Profile ids count.</param>
		/// <param name="profileIds">Profile identifiers.</param>
		/// <param name="scores">Scores.</param>
		/// <param name="rawScores">Raw scores.</param>
		/// <param name="timetag">Timetag.</param>
		public bool VerifyProfiles(int count, string[] profileIds, float[] scores, float[] rawScores, string timetag)
		{
			// This follows the same layout as the overload without a time tag: count pointer-sized
			// slots, each pointing to a UTF-16 copy of one id.
			IntPtr _profileIds = Marshal.AllocHGlobal(count * Marshal.SizeOf(typeof(IntPtr)));
			for(int i = 0; i < count; ++i)
			{
				Marshal.WriteIntPtr(_profileIds, i * Marshal.SizeOf(typeof(IntPtr)), Marshal.StringToHGlobalUni(profileIds[i]));
			}
			bool result = XCWrapperLibrary.jalbevioVerifyProfilesWithTimeTags(this.recognizer_, count, _profileIds, scores, rawScores, timetag);
			// The strings are freed after the call and before the array that holds their pointers.
			for(int i = 0; i < count; ++i)
			{
				Marshal.FreeHGlobal(Marshal.ReadIntPtr(_profileIds, i * Marshal.SizeOf(typeof(IntPtr))));
			}
			Marshal.FreeHGlobal(_profileIds);
			return result;
		}

		/// <summary>
		/// Classify the specified classCount and classScores.
		/// </summary>
		/// <param name="classCount">Class count.</param>
		/// <param name="classScores">Class scores.</param>
		public bool Classify(ref int classCount, ref float classScores)
		{
			return XCWrapperLibrary.jalbevioClassify(this.recognizer_, ref classCount, ref classScores);
		}

		/// <summary>
		/// Classifies the profiles.
		/// </summary>
		/// <returns><c>true</c>, if profiles was classifyed, <c>false</c> otherwise.</returns>
		/// <param name="count">Profile ids count.</param>
		/// <param name="profileIds">Profile identifiers.</param>
		/// <param name="classCount">Class count.</param>
		/// <param name="classScores">Class scores.</param>
		public bool ClassifyProfiles(int count, string[] profileIds, int[] classCount, float[] classScores)
		{
			// This follows the same pointer-array layout as VerifyProfiles. The classCount and
			// classScores arrays must be large enough for what the engine writes, and their sizes
			// are not checked here.
			IntPtr _profileIds = Marshal.AllocHGlobal(count * Marshal.SizeOf(typeof(IntPtr)));
			for(int i = 0; i < count; ++i)
			{
				Marshal.WriteIntPtr(_profileIds, i * Marshal.SizeOf(typeof(IntPtr)), Marshal.StringToHGlobalUni(profileIds[i]));
			}
			bool result = XCWrapperLibrary.jalbevioClassifyProfiles(this.recognizer_, count, _profileIds, classCount, classScores);
			for(int i = 0; i < count; ++i)
			{
				// Each string is freed before the pointer array, in the same order used for
				// verification.
				Marshal.FreeHGlobal(Marshal.ReadIntPtr(_profileIds, i * Marshal.SizeOf(typeof(IntPtr))));
			}
			Marshal.FreeHGlobal(_profileIds);
			return result;
		}

		/// <summary>
		/// Filter the specified text.
		/// </summary>
		/// <param name="text">Text.</param>
		public string Filter(string text)
		{
			// Null filter properties are passed to the engine as a null pointer.
			return XCWrapperLibrary.jalbevioFilter(this.recognizer_, text, null);
		}

		/// <summary>
		/// Filter the specified text and filterProperties.
		/// </summary>
		/// <param name="text">Text.</param>
		/// <param name="filterProperties">Filter properties.</param>
		public string Filter(string text, string filterProperties)
		{
			return XCWrapperLibrary.jalbevioFilter(this.recognizer_, text, filterProperties);
		}

		/// <summary>
		/// Connect the specified grammarFileNames.
		/// </summary>
		/// <param name="grammarFileNames">Grammar file names.</param>
		public bool Connect(string grammarFileNames)
		{
			return XCWrapperLibrary.jalbevioConnect(this.recognizer_, grammarFileNames);
		}

		/// <summary>
		/// Disconnect this instance.
		/// </summary>
		public bool Disconnect()
		{
			return XCWrapperLibrary.jalbevioDisconnect(this.recognizer_);
		}

		/// <summary>
		/// Determines whether connecting.
		/// </summary>
		/// <returns><c>true</c> if this instance is connecting; otherwise, <c>false</c>.</returns>
		public bool IsConnecting()
		{
			return XCWrapperLibrary.jalbevioIsConnecting(this.recognizer_);
		}

		/// <summary>
		/// Determines whether connected.
		/// </summary>
		/// <returns><c>true</c> if this instance is connected; otherwise, <c>false</c>.</returns>
		public bool IsConnected()
		{
			return XCWrapperLibrary.jalbevioIsConnected(this.recognizer_);
		}

		/// <summary>
		/// Sleep the specified timeout.
		/// </summary>
		/// <param name="timeout">Timeout.</param>
		public void Sleep(int timeout)
		{
			XCWrapperLibrary.jalbevioSleep(timeout);
		}

		/// <summary>
		/// Validates the spoken.
		/// </summary>
		/// <returns><c>true</c>, if spoken was validated, <c>false</c> otherwise.</returns>
		/// <param name="spoken">Spoken.</param>
		/// <param name="language">Language.</param>
		public bool ValidateSpoken(string spoken, string language)
		{
			return XCWrapperLibrary.jalbevioValidateSpoken(spoken, language);
		}

		/// <summary>
		/// Normalizes the spoken.
		/// </summary>
		/// <returns>The spoken.</returns>
		/// <param name="spoken">Spoken.</param>
		/// <param name="language">Language.</param>
		public string NormalizeSpoken(string spoken, string language)
		{
			// The output capacity is twice the input length plus one for the terminator. For
			// example, 5 input characters allow up to 10 output characters in an 11-slot buffer. A
			// null spoken throws before any native call is made.
			int length = spoken.Length * 2;
			System.Text.StringBuilder normalizeSpoken = new System.Text.StringBuilder(length + 1);
			// The builder starts holding a single NUL character.
			normalizeSpoken.Append('\0');
			// The length passed includes the terminator slot, matching the capacity given above.
			XCWrapperLibrary.jalbevioNormalizeSpoken(spoken, normalizeSpoken, length + 1, language);
			return normalizeSpoken.ToString();
		}

		/// <summary>
		/// Checks the word.
		/// </summary>
		/// <returns><c>true</c>, if the word is found that both strings match, <c>false</c> otherwise.</returns>
		/// <param name="written">Written.</param>
		/// <param name="spoken">Spoken.</param>
		public bool CheckWord(string written, string spoken)
		{
			return XCWrapperLibrary.jalbevioCheckWord(this.recognizer_, written, spoken);
		}

		/// <summary>
		/// Native code calls this for every recognizer event. The pointer refers to a RESULT laid
		/// out as state followed by a UTF-16 string pointer.
		/// </summary>
		private void resultEventCallBack(IntPtr result, IntPtr userData)
		{
			// The lock is the same one SetListener takes. A listener swap therefore never happens
			// halfway through dispatching an event, and events from native threads are handled one
			// at a time.
			lock(callbackLock_)
			{
				// The native struct is copied into managed memory. Only the string it points to is
				// read, and nothing here frees that memory.
				RESULT _result = (RESULT)Marshal.PtrToStructure(result, typeof(RESULT));

				JalbevioResult _jalbevioResult = new JalbevioResult();
				_jalbevioResult.state_ = _result.state;
				// A null string pointer becomes an empty string, so listeners never receive null
				// text.
				_jalbevioResult.result_ = "";
				if (_result.result != IntPtr.Zero)
				{
					_jalbevioResult.result_ = Marshal.PtrToStringUni(_result.result);
				}

				// With no listener set, events are read and dropped.
				if (null != listener_)
				{
					switch (_jalbevioResult.state_)
					{
					case RESULT_STATE.Resumed:
						listener_.Resumed();
						break;
					case RESULT_STATE.Paused:
						// For Paused the result text must be a decimal integer, because int.Parse
						// throws FormatException on empty or non-numeric text. That exception
						// would surface inside the native callback.
						listener_.Paused(int.Parse(_jalbevioResult.result_));
						break;
					case RESULT_STATE.UtteranceStarted:
						// UtteranceStarted and UtteranceEnded carry a 64-bit number as text,
						// parsed with long.Parse under the same rule as Paused.
						listener_.UtteranceStarted(long.Parse(_jalbevioResult.result_));
						break;
					case RESULT_STATE.UtteranceEnded:
						listener_.UtteranceEnded(long.Parse(_jalbevioResult.result_));
						break;
					case RESULT_STATE.UtteranceTooLong:
						listener_.UtteranceTooLong();
						break;
					case RESULT_STATE.UtteranceTooLoud:
						listener_.UtteranceTooLoud();
						break;
					case RESULT_STATE.ResultCreated:
						listener_.ResultCreated();
						break;
					case RESULT_STATE.ResultUpdated:
						listener_.ResultUpdated(_jalbevioResult.result_);
						break;
					case RESULT_STATE.ResultAccepted:
						listener_.ResultAccepted(_jalbevioResult.result_);
						break;
					case RESULT_STATE.ResultRejected:
						listener_.ResultRejected(_jalbevioResult.result_);
						break;
					// Thread start and end states are deliberately swallowed and never reach the
					// listener.
					case RESULT_STATE.ThreadStarted:
					case RESULT_STATE.ThreadEnded:
						break;
					// Every other state goes to EventNotified with its raw text. This covers the
					// server, license and bandwidth states, and any value not named in
					// RESULT_STATE.
					default:
						listener_.EventNotified(_jalbevioResult.state_, _jalbevioResult.result_);
						break;
					}
				}
			}
		}
	}
}
