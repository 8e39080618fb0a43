/*
 * Binds the Java callback through which socket creation reports either a connected BluetoothSocket
 * or a failure message with its exception. The interface ties each method to its Java name and JNI
 * signature, and names a handler getter on the invoker class. The invoker wraps an existing Java
 * object that implements the callback. Its constructor checks the instance type and pins the
 * object's class as a global reference, which outbound calls use to look up and cache method IDs.
 * The static n_ methods run the other way: they turn raw JNI handles into managed objects and call
 * the managed implementation.
 */
using System;
using System.Text;
using Android.Bluetooth;
using Android.Runtime;

namespace Norvevia.BluetoothComponent
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.norvevia.bluetoothcomponent']/interface[@name='CreateBluetoothSocketThreadCallback']"
	[Register ("com/norvevia/bluetoothcomponent/CreateBluetoothSocketThreadCallback", "", "Norvevia.BluetoothComponent.ICreateBluetoothSocketThreadCallbackInvoker")]
	public interface ICreateBluetoothSocketThreadCallback : IJavaObject
	{

		/// <summary>
		/// The third Register argument names the static getter on the invoker that supplies the
		/// native-to-managed delegate for this method.
		/// </summary>
		[Register ("onConnected", "(Landroid/bluetooth/BluetoothSocket;)V", "GetOnConnected_Landroid_bluetooth_BluetoothSocket_Handler:Norvevia.BluetoothComponent.ICreateBluetoothSocketThreadCallbackInvoker, BluetoothComponent")]
		void OnConnected (BluetoothSocket socket);

		[Register ("onConnectionFailed", "(Ljava/lang/String;Ljava/lang/Exception;)V", "GetOnConnectionFailed_Ljava_lang_String_Ljava_lang_Exception_Handler:Norvevia.BluetoothComponent.ICreateBluetoothSocketThreadCallbackInvoker, BluetoothComponent")]
		void OnConnectionFailed (string message, Java.Lang.Exception exception);

	}

	/// <summary>
	/// DoNotGenerateAcw=true means no Java class is built for this type. It only wraps Java objects
	/// that already implement the interface.
	/// </summary>
	[global::Android.Runtime.Register ("com/norvevia/bluetoothcomponent/CreateBluetoothSocketThreadCallback", DoNotGenerateAcw=true)]
	internal class ICreateBluetoothSocketThreadCallbackInvoker : Java.Lang.Object, ICreateBluetoothSocketThreadCallback
	{
		// Metadata.xml XPath interface reference: path="/api/package[@name='com.norvevia.bluetoothcomponent']/interface[@name='CreateBluetoothSocketThreadCallback']"
		static IntPtr java_class_ref = JNIEnv.FindClass ("com/norvevia/bluetoothcomponent/CreateBluetoothSocketThreadCallback");

		/// <summary>
		/// Global reference to the wrapped object's concrete class. It is set in the constructor,
		/// released in Dispose, and used for every method ID lookup.
		/// </summary>
		IntPtr class_ref;

		public static ICreateBluetoothSocketThreadCallback GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return Java.Lang.Object.GetObject<ICreateBluetoothSocketThreadCallback> (handle, transfer);
		}
		/// <summary>
		/// Runs before the base constructor, so a handle of the wrong Java type throws
		/// InvalidCastException instead of being wrapped.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
							JNIEnv.GetClassNameFromInstance (handle), "com.norvevia.bluetoothcomponent.CreateBluetoothSocketThreadCallback"));
			return handle;
		}

		/// <summary>
		/// Frees the class reference only when one is held, then zeroes it, so a second Dispose
		/// does not delete the same global reference twice.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// GetObjectClass returns a local reference, which is valid only for the current JNI frame.
		/// It is promoted to a global reference and the local one is freed at once.
		/// </summary>
		public ICreateBluetoothSocketThreadCallbackInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		protected override IntPtr ThresholdClass {
			get { return this.class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (ICreateBluetoothSocketThreadCallbackInvoker); }
		}

		static Delegate cb_onConnected_Landroid_bluetooth_BluetoothSocket_;
#pragma warning disable 0169
		/// <summary>
		/// Builds the JNI-callable delegate on the first request and returns the same one
		/// afterwards.
		/// </summary>
		static Delegate GetOnConnected_Landroid_bluetooth_BluetoothSocket_Handler ()
		{
			if (cb_onConnected_Landroid_bluetooth_BluetoothSocket_ == null)
				cb_onConnected_Landroid_bluetooth_BluetoothSocket_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnConnected_Landroid_bluetooth_BluetoothSocket_);
			return cb_onConnected_Landroid_bluetooth_BluetoothSocket_;
		}

		/// <summary>
		/// Entry point when Java calls onConnected on a managed implementation. Both handles are
		/// passed with DoNotTransfer, so the wrappers borrow the JNI references rather than owning
		/// them.
		/// </summary>
		static void n_OnConnected_Landroid_bluetooth_BluetoothSocket_ (IntPtr jnienv, IntPtr native__this, IntPtr native_socket)
		{
			global::Norvevia.BluetoothComponent.ICreateBluetoothSocketThreadCallback __this = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.ICreateBluetoothSocketThreadCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Bluetooth.BluetoothSocket socket = global::Java.Lang.Object.GetObject<global::Android.Bluetooth.BluetoothSocket> (native_socket, JniHandleOwnership.DoNotTransfer);
			__this.OnConnected (socket);
		}
#pragma warning restore 0169

		IntPtr id_onConnected_Landroid_bluetooth_BluetoothSocket_;
		/// <summary>
		/// Calls into Java. The method ID is resolved against class_ref on the first call and
		/// cached per instance, then the socket is passed as the single JNI argument.
		/// </summary>
		public unsafe void OnConnected (Android.Bluetooth.BluetoothSocket socket)
		{
			if (id_onConnected_Landroid_bluetooth_BluetoothSocket_ == IntPtr.Zero)
				id_onConnected_Landroid_bluetooth_BluetoothSocket_ = JNIEnv.GetMethodID (class_ref, "onConnected", "(Landroid/bluetooth/BluetoothSocket;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (socket);
			JNIEnv.CallVoidMethod (Handle, id_onConnected_Landroid_bluetooth_BluetoothSocket_, __args);
		}

		static Delegate cb_onConnectionFailed_Ljava_lang_String_Ljava_lang_Exception_;
#pragma warning disable 0169
		static Delegate GetOnConnectionFailed_Ljava_lang_String_Ljava_lang_Exception_Handler ()
		{
			if (cb_onConnectionFailed_Ljava_lang_String_Ljava_lang_Exception_ == null)
				cb_onConnectionFailed_Ljava_lang_String_Ljava_lang_Exception_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_OnConnectionFailed_Ljava_lang_String_Ljava_lang_Exception_);
			return cb_onConnectionFailed_Ljava_lang_String_Ljava_lang_Exception_;
		}

		static void n_OnConnectionFailed_Ljava_lang_String_Ljava_lang_Exception_ (IntPtr jnienv, IntPtr native__this, IntPtr native_message, IntPtr native_exception)
		{
			global::Norvevia.BluetoothComponent.ICreateBluetoothSocketThreadCallback __this = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.ICreateBluetoothSocketThreadCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The Java string is copied into a managed string, and the JNI handle stays owned by
			// the caller.
			string message = JNIEnv.GetString (native_message, JniHandleOwnership.DoNotTransfer);
			Java.Lang.Exception exception = global::Java.Lang.Object.GetObject<Java.Lang.Exception> (native_exception, JniHandleOwnership.DoNotTransfer);
			__this.OnConnectionFailed (message, exception);
		}
#pragma warning restore 0169

		IntPtr id_onConnectionFailed_Ljava_lang_String_Ljava_lang_Exception_;
		public unsafe void OnConnectionFailed (string message, Java.Lang.Exception exception)
		{
			if (id_onConnectionFailed_Ljava_lang_String_Ljava_lang_Exception_ == IntPtr.Zero)
				id_onConnectionFailed_Ljava_lang_String_Ljava_lang_Exception_ = JNIEnv.GetMethodID (class_ref, "onConnectionFailed", "(Ljava/lang/String;Ljava/lang/Exception;)V");
			// The message has to become a Java string before the call. That creates a local
			// reference this method owns, which is deleted once CallVoidMethod returns.
			IntPtr native_message = JNIEnv.NewString (message);
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (native_message);
			__args [1] = new JValue (exception);
			JNIEnv.CallVoidMethod (Handle, id_onConnectionFailed_Ljava_lang_String_Ljava_lang_Exception_, __args);
			JNIEnv.DeleteLocalRef (native_message);
		}

	}
}
