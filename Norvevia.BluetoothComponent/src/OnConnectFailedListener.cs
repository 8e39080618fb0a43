/*
 * Binds the Java listener that reports a failed connection attempt, with the device info and the
 * exception, and adapts it to a .NET event. The invoker wraps a Java object that implements the
 * listener and forwards managed calls to it over JNI, caching the method ID on first use. The
 * implementor goes the other way: it is a Java-visible object whose callback raises an
 * EventHandler with ConnectFailedEventArgs. It passes the device info as the sender. The event
 * args carry only the exception.
 */
using System;
using Android.Bluetooth;
using Android.Runtime;

namespace Norvevia.BluetoothComponent
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.norvevia.bluetoothcomponent']/interface[@name='OnConnectFailedListener']"
	[Register ("com/norvevia/bluetoothcomponent/OnConnectFailedListener", "", "Norvevia.BluetoothComponent.IOnConnectFailedListenerInvoker")]
	public interface IOnConnectFailedListener : IJavaObject
	{

		/// <summary>
		/// The handler getter named here supplies the delegate that Java uses to reach a managed
		/// implementation of onConnectFailed.
		/// </summary>
		[Register ("onConnectFailed", "(Lcom/norvevia/bluetoothcomponent/BluetoothDeviceInfo;Ljava/lang/Exception;)V", "GetOnConnectFailed_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_Exception_Handler:Norvevia.BluetoothComponent.IOnConnectFailedListenerInvoker, BluetoothComponent")]
		void OnConnectFailed (global::Norvevia.BluetoothComponent.BluetoothDeviceInfo p0, Java.Lang.Exception exception);

	}

	[global::Android.Runtime.Register ("com/norvevia/bluetoothcomponent/OnConnectFailedListener", DoNotGenerateAcw=true)]
	internal class IOnConnectFailedListenerInvoker : Java.Lang.Object, IOnConnectFailedListener
	{
		// Metadata.xml XPath interface reference: path="/api/package[@name='com.norvevia.bluetoothcomponent']/interface[@name='OnConnectFailedListener']"
		static IntPtr java_class_ref = JNIEnv.FindClass ("com/norvevia/bluetoothcomponent/OnConnectFailedListener");

		/// <summary>
		/// Global reference to the implementing object's class, taken in the constructor and used
		/// for method ID lookups until Dispose frees it.
		/// </summary>
		IntPtr class_ref;

		public static IOnConnectFailedListener GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return Java.Lang.Object.GetObject<IOnConnectFailedListener> (handle, transfer);
		}
		/// <summary>
		/// Checks the handle against the listener interface before the base constructor stores it,
		/// so wrong types fail with InvalidCastException.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
							JNIEnv.GetClassNameFromInstance (handle), "com.norvevia.bluetoothcomponent.OnConnectFailedListener"));
			return handle;
		}

		/// <summary>
		/// Zeroing after the delete keeps repeated Dispose calls from freeing the reference again.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// The local class reference from GetObjectClass would expire with the JNI frame, so a
		/// global copy is kept and the local one is freed.
		/// </summary>
		public IOnConnectFailedListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		protected override IntPtr ThresholdClass {
			get { return this.class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (IOnConnectFailedListenerInvoker); }
		}

		static Delegate cb_onConnectFailed_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_Exception_;
#pragma warning disable 0169
		/// <summary>
		/// The delegate is created once and cached in the static field, and every later request
		/// returns that same delegate.
		/// </summary>
		static Delegate GetOnConnectFailed_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_Exception_Handler ()
		{
			if (cb_onConnectFailed_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_Exception_ == null)
				cb_onConnectFailed_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_Exception_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_OnConnectFailed_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_Exception_);
			return cb_onConnectFailed_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_Exception_;
		}

		/// <summary>
		/// Java-to-managed path. The target, the device info and the exception are all wrapped
		/// without taking ownership of their handles.
		/// </summary>
		static void n_OnConnectFailed_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_Exception_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_exception)
		{
			global::Norvevia.BluetoothComponent.IOnConnectFailedListener __this = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.IOnConnectFailedListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Norvevia.BluetoothComponent.BluetoothDeviceInfo p0 = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.BluetoothDeviceInfo> (native_p0, JniHandleOwnership.DoNotTransfer);
			Java.Lang.Exception exception = global::Java.Lang.Object.GetObject<Java.Lang.Exception> (native_exception, JniHandleOwnership.DoNotTransfer);
			__this.OnConnectFailed (p0, exception);
		}
#pragma warning restore 0169

		IntPtr id_onConnectFailed_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_Exception_;
		/// <summary>
		/// Both arguments are Java objects passed directly as JValues. Unlike the string-taking
		/// callbacks, there is no local reference to free afterwards.
		/// </summary>
		public unsafe void OnConnectFailed (global::Norvevia.BluetoothComponent.BluetoothDeviceInfo p0, Java.Lang.Exception exception)
		{
			if (id_onConnectFailed_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_Exception_ == IntPtr.Zero)
				id_onConnectFailed_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_Exception_ = JNIEnv.GetMethodID (class_ref, "onConnectFailed", "(Lcom/norvevia/bluetoothcomponent/BluetoothDeviceInfo;Ljava/lang/Exception;)V");
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (exception);
			JNIEnv.CallVoidMethod  (Handle, id_onConnectFailed_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_Exception_, __args);
		}

	}

	// Metadata.xml XPath class reference: path="/api/package[@name='com.norvevia.bluetoothcomponent']/class[@name='OnConnectFailedListener_ConnectFailedEventArgs']"
	public class ConnectFailedEventArgs : global::System.EventArgs
	{

		/// <summary>
		/// Holds only the exception, because the implementor passes the device info to handlers as
		/// the sender.
		/// </summary>
		public ConnectFailedEventArgs (Java.Lang.Exception exception)
		{
			this.exception = exception;
		}

		Java.Lang.Exception exception;
		public Java.Lang.Exception Exception {
			get { return exception; }
		}
	}

	/// <summary>
	/// Registered under a mono/ Java name, which is the Java class the runtime pairs with this
	/// managed type so that Java listener calls land here.
	/// </summary>
	[global::Android.Runtime.Register ("mono/com/norvevia/bluetoothcomponent/OnConnectFailedListenerImplementor")]
	internal sealed class IOnConnectFailedListenerImplementor : Java.Lang.Object, IOnConnectFailedListener {
		/// <summary>
		/// A plain delegate field rather than an event. Handlers are combined into it directly, and
		/// __IsEmpty reports when none remain.
		/// </summary>
		public EventHandler<ConnectFailedEventArgs> Handler;

		/// <summary>
		/// Creates the paired Java object in two steps. StartCreateInstance makes it and hands the
		/// local reference to the base, which takes ownership, and FinishCreateInstance then runs
		/// its no-argument constructor.
		/// </summary>
		public IOnConnectFailedListenerImplementor ()
			: base (
				global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/norvevia/bluetoothcomponent/OnConnectFailedListenerImplementor", "()V"),
				JniHandleOwnership.TransferLocalRef)
		{
			global::Android.Runtime.JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
		}

		public void OnConnectFailed (BluetoothDeviceInfo p0, Java.Lang.Exception exception)
		{
			// Reading the field into a local first means a handler removed between the null check
			// and the call cannot cause a null dereference.
			EventHandler<ConnectFailedEventArgs> __h = Handler;
			if (__h != null)
				__h (p0, new ConnectFailedEventArgs (exception));
		}

		/// <summary>
		/// True when no handler is attached, which lets the caller tell that the listener no longer
		/// has anyone to notify.
		/// </summary>
		internal static bool __IsEmpty (IOnConnectFailedListenerImplementor value)
		{
			return value.Handler == null;
		}
	}

}
