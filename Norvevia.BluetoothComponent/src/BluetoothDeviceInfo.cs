/*
 * Binds a Java device-info class to C#, exposing its name, MAC address and bond state as virtual
 * properties. Each getter resolves its Java method ID once into a static field and then calls
 * Java. The call is virtual when the object is exactly this type, and non-virtual on the bound
 * class when a C# subclass wraps it. The n_ callbacks run the other way: when Java invokes a
 * method on an object backed by a C# subclass, they fetch the managed wrapper and return its
 * property value. The shared state is the class handle plus the per-method ID and delegate caches.
 */
using System;
using Android.Bluetooth;
using Android.Runtime;

namespace Norvevia.BluetoothComponent
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.norvevia.bluetoothcomponent']/class[@name='BluetoothDeviceInfo']"
	[global::Android.Runtime.Register ("com/norvevia/bluetoothcomponent/BluetoothDeviceInfo", DoNotGenerateAcw=true)]
	public class BluetoothDeviceInfo : global::Java.Lang.Object {

		/// <summary>
		/// Zero until the first class_ref read fills it; all method-ID lookups below depend on it.
		/// </summary>
		internal static IntPtr java_class_handle;
		/// <summary>
		/// Looks the class up on first use and caches the handle in java_class_handle.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/norvevia/bluetoothcomponent/BluetoothDeviceInfo", ref java_class_handle);
			}
		}

		/// <summary>
		/// The getters compare against ThresholdType to pick a virtual or a non-virtual Java call.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (BluetoothDeviceInfo); }
		}

		/// <summary>
		/// Instances are made by the Java component and reach C# only as listener arguments, so
		/// only the wrapping constructor is bound.
		/// </summary>
		protected BluetoothDeviceInfo (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Kept in a static so the delegate handed to Java is not garbage-collected while Java may
		/// still call it.
		/// </summary>
		static Delegate cb_getName;
#pragma warning disable 0169
		/// <summary>
		/// Creates the delegate on the first request and returns the same instance afterwards.
		/// </summary>
		static Delegate GetGetNameHandler ()
		{
			if (cb_getName == null)
				cb_getName = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetName);
			return cb_getName;
		}

		static IntPtr n_GetName (IntPtr jnienv, IntPtr native__this)
		{
			// DoNotTransfer: the this-reference belongs to the JNI caller and must not be freed
			// here.
			global::Norvevia.BluetoothComponent.BluetoothDeviceInfo __this = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.BluetoothDeviceInfo> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The C# string is turned into a new Java string that is returned to the Java caller.
			return JNIEnv.NewString (__this.Name);
		}
#pragma warning restore 0169

		/// <summary>
		/// Zero means not yet resolved; the first Name read stores the ID and later reads reuse it.
		/// </summary>
		static IntPtr id_getName;
		public virtual unsafe string Name {
			[global::Android.Runtime.Register ("getName", "()Ljava/lang/String;", "GetGetNameHandler")]
			get {
				if (id_getName == IntPtr.Zero)
					id_getName = JNIEnv.GetMethodID (class_ref, "getName", "()Ljava/lang/String;");
				// The returned local reference is copied into a C# string and released at once.
				if (((object) this).GetType () == ThresholdType)
					return JNIEnv.GetString (JNIEnv.CallObjectMethod (((global::Java.Lang.Object) this).Handle, id_getName), JniHandleOwnership.TransferLocalRef);
				else
					return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getName", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_getMacAddress;
#pragma warning disable 0169
		static Delegate GetGetMacAddressHandler ()
		{
			if (cb_getMacAddress == null)
				cb_getMacAddress = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetMacAddress);
			return cb_getMacAddress;
		}

		static IntPtr n_GetMacAddress (IntPtr jnienv, IntPtr native__this)
		{
			global::Norvevia.BluetoothComponent.BluetoothDeviceInfo __this = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.BluetoothDeviceInfo> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.MacAddress);
		}
#pragma warning restore 0169

		static IntPtr id_getMacAddress;
		public virtual unsafe string MacAddress {
			[global::Android.Runtime.Register ("getMacAddress", "()Ljava/lang/String;", "GetGetMacAddressHandler")]
			get {
				if (id_getMacAddress == IntPtr.Zero)
					id_getMacAddress = JNIEnv.GetMethodID (class_ref, "getMacAddress", "()Ljava/lang/String;");
				// In a C# subclass, a virtual Java call would dispatch back through
				// n_GetMacAddress into the override and recurse, so the non-virtual call reaches
				// the Java implementation directly.
				if (((object) this).GetType () == ThresholdType)
					return JNIEnv.GetString (JNIEnv.CallObjectMethod (((global::Java.Lang.Object) this).Handle, id_getMacAddress), JniHandleOwnership.TransferLocalRef);
				else
					return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getMacAddress", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_getBondState;
#pragma warning disable 0169
		static Delegate GetGetBondStateHandler ()
		{
			if (cb_getBondState == null)
				cb_getBondState = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetBondState);
			return cb_getBondState;
		}

		/// <summary>
		/// Mirrors n_GetName but returns a primitive, so no string conversion or reference is
		/// involved.
		/// </summary>
		static int n_GetBondState (IntPtr jnienv, IntPtr native__this)
		{
			global::Norvevia.BluetoothComponent.BluetoothDeviceInfo __this = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.BluetoothDeviceInfo> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The enum is cast back to the Java int; for example, Bond.Bonded becomes 12.
			return (int) __this.BondState;
		}
#pragma warning restore 0169

		static IntPtr id_getBondState;
		/// <summary>
		/// Java returns BluetoothDevice's BOND_* int, which is cast unchecked to Bond (10, 11, 12).
		/// </summary>
		public virtual unsafe global::Android.Bluetooth.Bond BondState {
			[global::Android.Runtime.Register ("getBondState", "()I", "GetGetBondStateHandler")]
			get {
				// The ID is cached like the others; the non-virtual branch below resolves its ID
				// on every call instead.
				if (id_getBondState == IntPtr.Zero)
					id_getBondState = JNIEnv.GetMethodID (class_ref, "getBondState", "()I");
				if (((object) this).GetType () == ThresholdType)
					return (global::Android.Bluetooth.Bond) JNIEnv.CallIntMethod (((global::Java.Lang.Object) this).Handle, id_getBondState);
				else
					return (global::Android.Bluetooth.Bond) JNIEnv.CallNonvirtualIntMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getBondState", "()I"));
			}
		}
	}
}
