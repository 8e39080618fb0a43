/*
 * Binds the Java listener that signals a successful connection with the device info, and adapts it
 * to a plain .NET event. The interface declares the single onConnected callback with its JNI
 * signature. The invoker forwards managed calls to a Java implementation, resolving the method ID
 * through that object's own class on first use. The implementor is a Java-visible object whose
 * callback raises an EventHandler. No per-call data beyond the device is passed, so it uses
 * EventArgs.Empty instead of a custom args class.
 */
using System;
using Android.Bluetooth;
using Android.Runtime;

namespace Norvevia.BluetoothComponent
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.norvevia.bluetoothcomponent']/interface[@name='OnConnectedListener']"
	[Register ("com/norvevia/bluetoothcomponent/OnConnectedListener", "", "Norvevia.BluetoothComponent.IOnConnectedListenerInvoker")]
	public interface IOnConnectedListener : IJavaObject
	{

		/// <summary>
		/// Names the invoker's static getter, which the runtime uses to obtain the delegate for
		/// incoming onConnected calls.
		/// </summary>
		[Register ("onConnected", "(Lcom/norvevia/bluetoothcomponent/BluetoothDeviceInfo;)V", "GetOnConnected_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Handler:Norvevia.BluetoothComponent.IOnConnectedListenerInvoker, BluetoothComponent")]
		void OnConnected (global::Norvevia.BluetoothComponent.BluetoothDeviceInfo p0);

	}

	[global::Android.Runtime.Register ("com/norvevia/bluetoothcomponent/OnConnectedListener", DoNotGenerateAcw=true)]
	internal class IOnConnectedListenerInvoker : Java.Lang.Object, IOnConnectedListener
	{
		// Metadata.xml XPath interface reference: path="/api/package[@name='com.norvevia.bluetoothcomponent']/interface[@name='OnConnectedListener']"
		static IntPtr java_class_ref = JNIEnv.FindClass ("com/norvevia/bluetoothcomponent/OnConnectedListener");

		/// <summary>
		/// Class of the wrapped Java object, held as a global reference from construction until
		/// Dispose.
		/// </summary>
		IntPtr class_ref;

		public static IOnConnectedListener GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return Java.Lang.Object.GetObject<IOnConnectedListener> (handle, transfer);
		}
		/// <summary>
		/// Throws InvalidCastException before any wrapping happens if the Java object does not
		/// implement the listener.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
							JNIEnv.GetClassNameFromInstance (handle), "com.norvevia.bluetoothcomponent.OnConnectedListener"));
			return handle;
		}

		/// <summary>
		/// Releases the class reference at most once, because the field is zeroed after deletion,
		/// and then lets the base dispose the object handle.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// Keeps a global copy of the object's class for later method lookups and drops the
		/// short-lived local reference at once.
		/// </summary>
		public IOnConnectedListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		protected override IntPtr ThresholdClass {
			get { return this.class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (IOnConnectedListenerInvoker); }
		}

		static Delegate cb_onConnected_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_;
#pragma warning disable 0169
		/// <summary>
		/// Lazily creates one delegate for the three-pointer native signature (env, target, device)
		/// and reuses it on every call.
		/// </summary>
		static Delegate GetOnConnected_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Handler ()
		{
			if (cb_onConnected_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_ == null)
				cb_onConnected_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnConnected_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_);
			return cb_onConnected_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_;
		}

		/// <summary>
		/// Wraps the target and the device info with DoNotTransfer, so the JNI caller keeps
		/// ownership of both handles.
		/// </summary>
		static void n_OnConnected_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Norvevia.BluetoothComponent.IOnConnectedListener __this = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.IOnConnectedListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Norvevia.BluetoothComponent.BluetoothDeviceInfo p0 = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.BluetoothDeviceInfo> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.OnConnected (p0);
		}
#pragma warning restore 0169

		IntPtr id_onConnected_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_;
		/// <summary>
		/// The method ID is cached per instance after the first lookup, and the device info is the
		/// single argument.
		/// </summary>
		public unsafe void OnConnected (global::Norvevia.BluetoothComponent.BluetoothDeviceInfo p0)
		{
			if (id_onConnected_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_ == IntPtr.Zero)
				id_onConnected_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_ = JNIEnv.GetMethodID (class_ref, "onConnected", "(Lcom/norvevia/bluetoothcomponent/BluetoothDeviceInfo;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod  (Handle, id_onConnected_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_, __args);
		}

	}

	/// <summary>
	/// The mono/ registration names the Java class that forwards onConnected into this managed
	/// object.
	/// </summary>
	[global::Android.Runtime.Register ("mono/com/norvevia/bluetoothcomponent/OnConnectedListenerImplementor")]
	internal sealed class IOnConnectedListenerImplementor : Java.Lang.Object, IOnConnectedListener {
		/// <summary>
		/// A non-generic EventHandler, since handlers receive only the device info as sender.
		/// </summary>
		public EventHandler Handler;

		/// <summary>
		/// The Java peer is created first and then initialised with its no-argument constructor.
		/// The local reference passes to the base object.
		/// </summary>
		public IOnConnectedListenerImplementor ()
			: base (
				global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/norvevia/bluetoothcomponent/OnConnectedListenerImplementor", "()V"),
				JniHandleOwnership.TransferLocalRef)
		{
			global::Android.Runtime.JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
		}

		public void OnConnected (BluetoothDeviceInfo p0)
		{
			// The device info reaches handlers as the sender; the event has no arguments of its own.
			EventHandler __h = Handler;
			if (__h != null)
				__h (p0, EventArgs.Empty);
		}

		/// <summary>
		/// Reports whether Handler is null, meaning no handler is attached anymore.
		/// </summary>
		internal static bool __IsEmpty (IOnConnectedListenerImplementor value)
		{
			return value.Handler == null;
		}
	}
}
