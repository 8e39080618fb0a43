/*
 * Wraps a Java class that holds two integer message codes. The codes are exposed as constants, so
 * managed code can compare them without a JNI call. The rest is construction plumbing: the class
 * reference is found once and cached, and the constructor creates either this Java class or, for a
 * managed subclass, that subclass's Java counterpart.
 */
using System;
using Android.Runtime;

namespace Norvevia.BluetoothComponent
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.norvevia.bluetoothcomponent']/class[@name='MessageCodes']"
	[global::Android.Runtime.Register ("com/norvevia/bluetoothcomponent/MessageCodes", DoNotGenerateAcw=true)]
	public class MessageCodes : global::Java.Lang.Object {
		// Metadata.xml XPath field reference: path="/api/package[@name='com.norvevia.bluetoothcomponent']/class[@name='MessageCodes']/field[@name='CONNECTION_LOST']"
		[Register ("CONNECTION_LOST")]
		public const int ConnectionLost = (int) 2;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.norvevia.bluetoothcomponent']/class[@name='MessageCodes']/field[@name='LINE_RECEIVED']"
		[Register ("LINE_RECEIVED")]
		public const int LineReceived = (int) 1;

		internal static IntPtr java_class_handle;
		/// <summary>
		/// The ref overload caches the found class in java_class_handle, so only the first access
		/// does a class lookup.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/norvevia/bluetoothcomponent/MessageCodes", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (MessageCodes); }
		}

		/// <summary>
		/// Used when wrapping a Java instance that already exists; ownership of the reference
		/// follows transfer.
		/// </summary>
		protected MessageCodes (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		static IntPtr id_ctor;
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.norvevia.bluetoothcomponent']/class[@name='MessageCodes']/constructor[@name='MessageCodes' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe MessageCodes () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero handle means the Java object already exists, for example when it was
			// created from the Java side. In that case no second instance is made.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// A managed subclass needs its own Java type, created by type name with the
				// no-argument signature, instead of this class's constructor ID.
				if (GetType () != typeof (MessageCodes)) {
					SetHandle (
							JNIEnv.StartCreateInstance (GetType (), "()V"),
							JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "()V");
					return;
				}
				// The constructor ID is cached in a static field, so it is resolved once for all
				// instances.
				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				SetHandle (
						JNIEnv.StartCreateInstance (class_ref, id_ctor),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
			} finally {
			}
		}

	}
}
