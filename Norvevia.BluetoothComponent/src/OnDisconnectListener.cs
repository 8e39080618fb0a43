/*
 * Binds the Java listener that reports a disconnection with the device info, a reason string and
 * an exception, and adapts it to a .NET event. Calls from managed code go through the invoker,
 * which converts the reason into a Java string and calls the Java implementation by a cached
 * method ID. Calls from Java arrive through the static n_ method, which unwraps the handles and
 * calls the managed implementation. The implementor turns each callback into an EventHandler call
 * with DisconnectEventArgs, using the device info as the sender.
 */
using System;
using System.Text;
using Android.Bluetooth;
using Android.Runtime;

namespace Norvevia.BluetoothComponent
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.norvevia.bluetoothcomponent']/interface[@name='OnDisconnectListener']"
	[Register ("com/norvevia/bluetoothcomponent/OnDisconnectListener", "", "Norvevia.BluetoothComponent.IOnDisconnectListenerInvoker")]
	public interface IOnDisconnectListener : IJavaObject
	{

		/// <summary>
		/// The JNI signature lists the device info, a String and an Exception in that order. The
		/// handler getter named here supplies the matching five-pointer delegate.
		/// </summary>
		[Register ("onDisconnected", "(Lcom/norvevia/bluetoothcomponent/BluetoothDeviceInfo;Ljava/lang/String;Ljava/lang/Exception;)V", "GetOnDisconnected_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_String_Ljava_lang_Exception_Handler:Norvevia.BluetoothComponent.IOnDisconnectListenerInvoker, BluetoothComponent")]
		void OnDisconnected (global::Norvevia.BluetoothComponent.BluetoothDeviceInfo p0, string reason, Java.Lang.Exception exception);

	}

	[global::Android.Runtime.Register ("com/norvevia/bluetoothcomponent/OnDisconnectListener", DoNotGenerateAcw=true)]
	internal class IOnDisconnectListenerInvoker : Java.Lang.Object, IOnDisconnectListener
	{
		// Metadata.xml XPath interface reference: path="/api/package[@name='com.norvevia.bluetoothcomponent']/interface[@name='OnDisconnectListener']"
		static IntPtr java_class_ref = JNIEnv.FindClass ("com/norvevia/bluetoothcomponent/OnDisconnectListener");

		/// <summary>
		/// Global reference to the implementing object's class. The constructor sets it, method ID
		/// lookups read it, and Dispose clears it.
		/// </summary>
		IntPtr class_ref;

		public static IOnDisconnectListener GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return Java.Lang.Object.GetObject<IOnDisconnectListener> (handle, transfer);
		}
		/// <summary>
		/// Validation happens inside the base constructor call, so an incompatible handle is
		/// rejected before the wrapper takes ownership of it.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
							JNIEnv.GetClassNameFromInstance (handle), "com.norvevia.bluetoothcomponent.OnDisconnectListener"));
			return handle;
		}

		/// <summary>
		/// The zero check plus reset make Dispose idempotent with respect to the class reference.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// Promotes the object's class to a global reference so it outlives the current JNI frame,
		/// then frees the local reference.
		/// </summary>
		public IOnDisconnectListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		protected override IntPtr ThresholdClass {
			get { return this.class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (IOnDisconnectListenerInvoker); }
		}

		static Delegate cb_onDisconnected_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_String_Ljava_lang_Exception_;
#pragma warning disable 0169
		/// <summary>
		/// The five-pointer delegate (env, target, device, reason, exception) is built on first
		/// request and reused afterwards.
		/// </summary>
		static Delegate GetOnDisconnected_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_String_Ljava_lang_Exception_Handler ()
		{
			if (cb_onDisconnected_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_String_Ljava_lang_Exception_ == null)
				cb_onDisconnected_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_String_Ljava_lang_Exception_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_OnDisconnected_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_String_Ljava_lang_Exception_);
			return cb_onDisconnected_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_String_Ljava_lang_Exception_;
		}

		/// <summary>
		/// Converts each JNI handle without taking ownership. The reason is copied into a managed
		/// string, and the device and exception become wrapper objects.
		/// </summary>
		static void n_OnDisconnected_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_String_Ljava_lang_Exception_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_reason, IntPtr native_exception)
		{
			global::Norvevia.BluetoothComponent.IOnDisconnectListener __this = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.IOnDisconnectListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Norvevia.BluetoothComponent.BluetoothDeviceInfo p0 = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.BluetoothDeviceInfo> (native_p0, JniHandleOwnership.DoNotTransfer);
			string reason = JNIEnv.GetString (native_reason, JniHandleOwnership.DoNotTransfer);
			Java.Lang.Exception exception = global::Java.Lang.Object.GetObject<Java.Lang.Exception> (native_exception, JniHandleOwnership.DoNotTransfer);
			__this.OnDisconnected (p0, reason, exception);
		}
#pragma warning restore 0169

		IntPtr id_onDisconnected_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_String_Ljava_lang_Exception_;
		/// <summary>
		/// Looks up the method ID once per instance, then passes the three arguments in the order
		/// the JNI signature requires.
		/// </summary>
		public unsafe void OnDisconnected (global::Norvevia.BluetoothComponent.BluetoothDeviceInfo p0, string reason, Java.Lang.Exception exception)
		{
			if (id_onDisconnected_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_String_Ljava_lang_Exception_ == IntPtr.Zero)
				id_onDisconnected_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_String_Ljava_lang_Exception_ = JNIEnv.GetMethodID (class_ref, "onDisconnected", "(Lcom/norvevia/bluetoothcomponent/BluetoothDeviceInfo;Ljava/lang/String;Ljava/lang/Exception;)V");
			// NewString creates a local reference owned by this method. It is freed after the call
			// so repeated disconnect reports do not pile up local references.
			IntPtr native_reason = JNIEnv.NewString (reason);
			JValue* __args = stackalloc JValue [3];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (native_reason);
			__args [2] = new JValue (exception);
			JNIEnv.CallVoidMethod  (Handle, id_onDisconnected_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_String_Ljava_lang_Exception_, __args);
			JNIEnv.DeleteLocalRef (native_reason);
		}

	}

	// Metadata.xml XPath class reference: path="/api/package[@name='com.norvevia.bluetoothcomponent']/class[@name='OnDisconnectListener_DisconnectEventArgs']"
	public class DisconnectEventArgs : global::System.EventArgs
	{

		/// <summary>
		/// Carries the reason and the exception, while the device info travels separately as the
		/// event sender.
		/// </summary>
		public DisconnectEventArgs (string reason, Java.Lang.Exception exception)
		{
			this.reason = reason;
			this.exception = exception;
		}

		string reason;
		public string Reason {
			get { return reason; }
		}

		Java.Lang.Exception exception;
		public Java.Lang.Exception Exception {
			get { return exception; }
		}
	}

	[global::Android.Runtime.Register ("mono/com/norvevia/bluetoothcomponent/OnDisconnectListenerImplementor")]
	internal sealed class IOnDisconnectListenerImplementor : Java.Lang.Object, IOnDisconnectListener {
		/// <summary>
		/// Delegate field checked by __IsEmpty. A null value means no handlers remain.
		/// </summary>
		public EventHandler<DisconnectEventArgs> Handler;

		/// <summary>
		/// StartCreateInstance builds the Java peer and its local reference is handed to the base.
		/// FinishCreateInstance then runs the Java no-argument constructor.
		/// </summary>
		public IOnDisconnectListenerImplementor ()
			: base (
				global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/norvevia/bluetoothcomponent/OnDisconnectListenerImplementor", "()V"),
				JniHandleOwnership.TransferLocalRef)
		{
			global::Android.Runtime.JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
		}

		public void OnDisconnected (BluetoothDeviceInfo p0, string reason, Java.Lang.Exception exception)
		{
			// Takes one snapshot of the delegate so the check and the call see the same value even
			// if handlers change concurrently.
			EventHandler<DisconnectEventArgs> __h = Handler;
			if (__h != null)
				__h (p0, new DisconnectEventArgs (reason, exception));
		}

		/// <summary>
		/// Reports whether the listener still has any handler to notify.
		/// </summary>
		internal static bool __IsEmpty (IOnDisconnectListenerImplementor value)
		{
			return value.Handler == null;
		}
	}

}
