/*
 * Binds the Java listener that delivers one received line of text together with the device info,
 * and adapts it to a .NET event. The invoker calls the Java implementation over JNI. It turns the
 * managed message into a Java string for each call and frees that string afterwards. The static n_
 * method handles the reverse direction, copying the Java string into a managed one before calling
 * the managed implementation. The implementor raises an EventHandler with LineReceivedEventArgs
 * holding the message, and passes the device info as the sender.
 */
using System;
using System.Text;
using Android.Bluetooth;
using Android.Runtime;

namespace Norvevia.BluetoothComponent
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.norvevia.bluetoothcomponent']/interface[@name='OnLineReceivedListener']"
	[Register ("com/norvevia/bluetoothcomponent/OnLineReceivedListener", "", "Norvevia.BluetoothComponent.IOnLineReceivedListenerInvoker")]
	public interface IOnLineReceivedListener : IJavaObject
	{

		/// <summary>
		/// Signature takes the device info and a String. The named handler getter provides the
		/// delegate for calls arriving from Java.
		/// </summary>
		[Register ("onLineReceived", "(Lcom/norvevia/bluetoothcomponent/BluetoothDeviceInfo;Ljava/lang/String;)V", "GetOnLineReceived_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_String_Handler:Norvevia.BluetoothComponent.IOnLineReceivedListenerInvoker, BluetoothComponent")]
		void OnLineReceived (global::Norvevia.BluetoothComponent.BluetoothDeviceInfo p0, string message);

	}

	[global::Android.Runtime.Register ("com/norvevia/bluetoothcomponent/OnLineReceivedListener", DoNotGenerateAcw=true)]
	internal class IOnLineReceivedListenerInvoker : Java.Lang.Object, IOnLineReceivedListener
	{
		// Metadata.xml XPath interface reference: path="/api/package[@name='com.norvevia.bluetoothcomponent']/interface[@name='OnLineReceivedListener']"
		static IntPtr java_class_ref = JNIEnv.FindClass ("com/norvevia/bluetoothcomponent/OnLineReceivedListener");

		/// <summary>
		/// Global class reference for the wrapped object, used to resolve onLineReceived and freed
		/// in Dispose.
		/// </summary>
		IntPtr class_ref;

		public static IOnLineReceivedListener GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return Java.Lang.Object.GetObject<IOnLineReceivedListener> (handle, transfer);
		}
		/// <summary>
		/// Only handles whose Java object implements the listener pass; anything else throws
		/// InvalidCastException.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
							JNIEnv.GetClassNameFromInstance (handle), "com.norvevia.bluetoothcomponent.OnLineReceivedListener"));
			return handle;
		}

		/// <summary>
		/// Deletes the global class reference if one is held, zeroes it to prevent a double delete,
		/// and then disposes the base handle.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// The class reference from GetObjectClass is local, so a global copy is kept for the
		/// object's lifetime and the local one is released.
		/// </summary>
		public IOnLineReceivedListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		protected override IntPtr ThresholdClass {
			get { return this.class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (IOnLineReceivedListenerInvoker); }
		}

		static Delegate cb_onLineReceived_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_String_;
#pragma warning disable 0169
		/// <summary>
		/// One four-pointer delegate is created on demand and kept in the static field for all
		/// later calls.
		/// </summary>
		static Delegate GetOnLineReceived_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_String_Handler ()
		{
			if (cb_onLineReceived_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_String_ == null)
				cb_onLineReceived_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_OnLineReceived_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_String_);
			return cb_onLineReceived_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_String_;
		}

		/// <summary>
		/// Copies the message into a managed string and wraps the device info, without taking
		/// ownership of either handle, before calling the managed implementation.
		/// </summary>
		static void n_OnLineReceived_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_message)
		{
			global::Norvevia.BluetoothComponent.IOnLineReceivedListener __this = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.IOnLineReceivedListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Norvevia.BluetoothComponent.BluetoothDeviceInfo p0 = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.BluetoothDeviceInfo> (native_p0, JniHandleOwnership.DoNotTransfer);
			string message = JNIEnv.GetString (native_message, JniHandleOwnership.DoNotTransfer);
			__this.OnLineReceived (p0, message);
		}
#pragma warning restore 0169

		IntPtr id_onLineReceived_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_String_;
		/// <summary>
		/// Resolves and caches the method ID on the first call, then builds a two-argument JValue
		/// array on the stack.
		/// </summary>
		public unsafe void OnLineReceived (global::Norvevia.BluetoothComponent.BluetoothDeviceInfo p0, string message)
		{
			if (id_onLineReceived_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_String_ == IntPtr.Zero)
				id_onLineReceived_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "onLineReceived", "(Lcom/norvevia/bluetoothcomponent/BluetoothDeviceInfo;Ljava/lang/String;)V");
			// Each call makes a new Java string from the message, and the local reference is
			// deleted after CallVoidMethod so it does not stay live.
			IntPtr native_message = JNIEnv.NewString (message);
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (native_message);
			JNIEnv.CallVoidMethod  (Handle, id_onLineReceived_Lcom_norvevia_bluetoothcomponent_BluetoothDeviceInfo_Ljava_lang_String_, __args);
			JNIEnv.DeleteLocalRef (native_message);
		}

	}

	// Metadata.xml XPath class reference: path="/api/package[@name='com.norvevia.bluetoothcomponent']/class[@name='OnLineReceivedListener_LineReceivedEventArgs']"
	public class LineReceivedEventArgs : global::System.EventArgs
	{

		/// <summary>
		/// Holds the received text, and the device info is delivered as the sender instead.
		/// </summary>
		public LineReceivedEventArgs (string message)
		{
			this.message = message;
		}

		string message;
		public string Message {
			get { return message; }
		}
	}

	[global::Android.Runtime.Register ("mono/com/norvevia/bluetoothcomponent/OnLineReceivedListenerImplementor")]
	internal sealed class IOnLineReceivedListenerImplementor : Java.Lang.Object, IOnLineReceivedListener {
		/// <summary>
		/// Handlers are combined into this field directly. Null means none are attached, which
		/// __IsEmpty reports.
		/// </summary>
		public EventHandler<LineReceivedEventArgs> Handler;

		/// <summary>
		/// Creates and initialises the paired Java object, passing ownership of its local reference
		/// to the base.
		/// </summary>
		public IOnLineReceivedListenerImplementor ()
			: base (
				global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/norvevia/bluetoothcomponent/OnLineReceivedListenerImplementor", "()V"),
				JniHandleOwnership.TransferLocalRef)
		{
			global::Android.Runtime.JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
		}

		public void OnLineReceived (BluetoothDeviceInfo p0, string message)
		{
			// The local copy keeps the null check and the invocation consistent if Handler is
			// changed on another thread.
			EventHandler<LineReceivedEventArgs> __h = Handler;
			if (__h != null)
				__h (p0, new LineReceivedEventArgs (message));
		}

		/// <summary>
		/// True when no line handler is attached.
		/// </summary>
		internal static bool __IsEmpty (IOnLineReceivedListenerImplementor value)
		{
			return value.Handler == null;
		}
	}

}
