/*
 * Wraps a Java connector object for one Bluetooth device, so C# code can start and stop a
 * connection, read its state and devices, and receive connect, failure, disconnect and line
 * events. Each managed call looks up a JNI method ID against the Java class, caches it, and
 * invokes the Java method on the object's handle. When the instance is a C# subclass, that call is
 * nonvirtual. In the other direction, Java calls static n_ callbacks, reached through cached
 * delegates named in the Register attributes; these wrap the raw handles and forward to the
 * virtual C# members, so overrides run. The four C# events sit on top of the listener setters:
 * adding the first handler creates an implementor and registers it with Java, and removing the
 * last handler clears the Java listener with null.
 */
using System;
using Android.Runtime;

namespace Norvevia.BluetoothComponent
{
    /// <summary>
    /// Maps this class to its Java type name. DoNotGenerateAcw means no new Java class is produced
    /// for it, so the Java class named here must already exist at runtime.
    /// </summary>
    [global::Android.Runtime.Register ("com/norvevia/bluetoothcomponent/BluetoothDeviceConnector", DoNotGenerateAcw=true)]
    public class BluetoothDeviceConnector : global::Java.Lang.Object, global::Norvevia.BluetoothComponent.ICreateBluetoothSocketThreadCallback {
        /// <summary>
        /// Holds the implementor behind the ConnectFailed event. The reference is weak, so this
        /// wrapper alone does not keep the implementor alive. EventHelper reuses the implementor
        /// while it is reachable.
        /// </summary>
        private global::System.WeakReference weak_implementor_SetOnConnectFailedListener;
        
        /// <summary>
        /// JNI method ID, looked up against class_ref on the first call and reused after that.
        /// IntPtr.Zero means it has not been resolved yet.
        /// </summary>
        static IntPtr id_setOnConnectFailedListener_Lcom_norvevia_bluetoothcomponent_OnConnectFailedListener_;
        /// <summary>
        /// The Register attribute ties this method to its Java name and signature. It also names
        /// the handler getter through which Java reaches the managed method when a subclass
        /// overrides it.
        /// </summary>
        [global::Android.Runtime.Register ("setOnConnectFailedListener", "(Lcom/norvevia/bluetoothcomponent/OnConnectFailedListener;)V", "GetSetOnConnectFailedListener_Lcom_norvevia_bluetoothcomponent_OnConnectFailedListener_Handler")]
        public virtual unsafe void SetOnConnectFailedListener (Norvevia.BluetoothComponent.IOnConnectFailedListener p0)
        {
            if (id_setOnConnectFailedListener_Lcom_norvevia_bluetoothcomponent_OnConnectFailedListener_ == IntPtr.Zero)
                id_setOnConnectFailedListener_Lcom_norvevia_bluetoothcomponent_OnConnectFailedListener_ = JNIEnv.GetMethodID (class_ref, "setOnConnectFailedListener", "(Lcom/norvevia/bluetoothcomponent/OnConnectFailedListener;)V");
            // One JValue per Java parameter, allocated on the stack, so nothing has to be freed
            // after the call.
            JValue* __args = stackalloc JValue [1];
            // JValue carries the listener's Java handle. The ConnectFailed remove path passes null
            // here to clear the Java listener.
            __args [0] = new JValue (p0);
            // If the runtime type is exactly this class, an ordinary virtual call is enough. A C#
            // subclass has a Java peer that overrides the method and calls back into managed code,
            // so a virtual call would land in that override again. The nonvirtual call against
            // ThresholdClass runs this class's Java implementation, as a base call should. On that
            // path the method ID is looked up on every call rather than cached.
            if (((object) this).GetType () == ThresholdType)
                JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_setOnConnectFailedListener_Lcom_norvevia_bluetoothcomponent_OnConnectFailedListener_, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setOnConnectFailedListener", "(Lcom/norvevia/bluetoothcomponent/OnConnectFailedListener;)V"), __args);
            // Keeps the listener wrapper reachable until the Java call returns, so its handle
            // stays valid while Java reads it.
            GC.KeepAlive (p0);
        }
        
        /// <summary>
        /// Delegate for the Java-to-C# direction. It is built once and held in a static, so it
        /// stays reachable as long as Java can call it.
        /// </summary>
        private static Delegate cb_setOnConnectFailedListener_Lcom_norvevia_bluetoothcomponent_OnConnectFailedListener_;
#pragma warning disable 0169
        /// <summary>
        /// Named in the Register attribute of SetOnConnectFailedListener. Returns the delegate that
        /// routes Java calls of setOnConnectFailedListener to the static callback below.
        /// </summary>
        private static Delegate GetSetOnConnectFailedListener_Lcom_norvevia_bluetoothcomponent_OnConnectFailedListener_Handler ()
        {
            // JNINativeWrapper.CreateDelegate wraps the callback with the runtime's exception
            // handling for native entry points. The null check means the wrapping happens only
            // once.
            if (cb_setOnConnectFailedListener_Lcom_norvevia_bluetoothcomponent_OnConnectFailedListener_ == null)
                cb_setOnConnectFailedListener_Lcom_norvevia_bluetoothcomponent_OnConnectFailedListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetOnConnectFailedListener_Lcom_norvevia_bluetoothcomponent_OnConnectFailedListener_);
            return cb_setOnConnectFailedListener_Lcom_norvevia_bluetoothcomponent_OnConnectFailedListener_;
        }
        
        /// <summary>
        /// Runs when Java invokes the method on an object whose Java class belongs to a C#
        /// subclass. It turns the raw handles into wrappers and calls the virtual method, so the
        /// subclass override runs.
        /// </summary>
        private static void n_SetOnConnectFailedListener_Lcom_norvevia_bluetoothcomponent_OnConnectFailedListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            // DoNotTransfer is used because these references belong to the JNI call frame, and the
            // wrapper must not release them.
            global::Norvevia.BluetoothComponent.BluetoothDeviceConnector __this = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.BluetoothDeviceConnector> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // A zero native_p0 yields a null listener here, and that null is passed on unchanged.
            global::Norvevia.BluetoothComponent.IOnConnectFailedListener p0 = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.IOnConnectFailedListener> (native_p0, JniHandleOwnership.DoNotTransfer);
            __this.SetOnConnectFailedListener (p0);
        }
#pragma warning restore 0169
        
        /// <summary>
        /// Same lazy delegate caching as the listener setters, used for Java calls of
        /// getConnectedDevice.
        /// </summary>
        static Delegate cb_getConnectedDevice;
#pragma warning disable 0169
        static Delegate GetGetConnectedDeviceHandler ()
        {
            if (cb_getConnectedDevice == null)
                cb_getConnectedDevice = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetConnectedDevice);
            return cb_getConnectedDevice;
        }
        
        /// <summary>
        /// Reads the managed property, so an overriding getter in a C# subclass decides what Java
        /// receives.
        /// </summary>
        static IntPtr n_GetConnectedDevice (IntPtr jnienv, IntPtr native__this)
        {
            global::Norvevia.BluetoothComponent.BluetoothDeviceConnector __this = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.BluetoothDeviceConnector> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // ToLocalJniHandle gives Java a new local reference to the returned device, which the
            // JNI frame then owns.
            return JNIEnv.ToLocalJniHandle (__this.ConnectedDevice);
        }
#pragma warning restore 0169
        
        /// <summary>
        /// Method ID for getConnectedDevice, cached after the first lookup.
        /// </summary>
        static IntPtr id_getConnectedDevice;
        /// <summary>
        /// Each read crosses into Java and wraps whatever device the Java object returns. Nothing
        /// is stored on the C# side, so two reads can differ.
        /// </summary>
        public virtual unsafe global::Android.Bluetooth.BluetoothDevice ConnectedDevice {
            [global::Android.Runtime.Register ("getConnectedDevice", "()Landroid/bluetooth/BluetoothDevice;", "GetGetConnectedDeviceHandler")]
            get {
                // The method ID is resolved once against class_ref, and IntPtr.Zero marks it as
                // not looked up yet.
                if (id_getConnectedDevice == IntPtr.Zero)
                    id_getConnectedDevice = JNIEnv.GetMethodID (class_ref, "getConnectedDevice", "()Landroid/bluetooth/BluetoothDevice;");
                // TransferLocalRef lets the wrapper take over the local reference returned by the
                // call, so that reference is not leaked.
                if (((object) this).GetType () == ThresholdType)
                    return global::Java.Lang.Object.GetObject<global::Android.Bluetooth.BluetoothDevice> (JNIEnv.CallObjectMethod (((global::Java.Lang.Object) this).Handle, id_getConnectedDevice), JniHandleOwnership.TransferLocalRef);
                else
                    return global::Java.Lang.Object.GetObject<global::Android.Bluetooth.BluetoothDevice> (JNIEnv.CallNonvirtualObjectMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getConnectedDevice", "()Landroid/bluetooth/BluetoothDevice;")), JniHandleOwnership.TransferLocalRef);
            }
        }
        
        /// <summary>
        /// Delegate cache for Java calls of getConnectingDevice, built in the same way as
        /// cb_getConnectedDevice.
        /// </summary>
        static Delegate cb_getConnectingDevice;
#pragma warning disable 0169
        static Delegate GetGetConnectingDeviceHandler ()
        {
            if (cb_getConnectingDevice == null)
                cb_getConnectingDevice = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetConnectingDevice);
            return cb_getConnectingDevice;
        }
        
        /// <summary>
        /// Forwards to the virtual ConnectingDevice property and returns a local reference to its
        /// result.
        /// </summary>
        static IntPtr n_GetConnectingDevice (IntPtr jnienv, IntPtr native__this)
        {
            global::Norvevia.BluetoothComponent.BluetoothDeviceConnector __this = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.BluetoothDeviceConnector> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            return JNIEnv.ToLocalJniHandle (__this.ConnectingDevice);
        }
#pragma warning restore 0169
        
        /// <summary>
        /// Method ID for getConnectingDevice, resolved on first use.
        /// </summary>
        static IntPtr id_getConnectingDevice;
        /// <summary>
        /// Same path as ConnectedDevice, but it reads getConnectingDevice, which is a separate Java
        /// value.
        /// </summary>
        public virtual unsafe global::Android.Bluetooth.BluetoothDevice ConnectingDevice {
            [global::Android.Runtime.Register ("getConnectingDevice", "()Landroid/bluetooth/BluetoothDevice;", "GetGetConnectingDeviceHandler")]
            get {
                if (id_getConnectingDevice == IntPtr.Zero)
                    id_getConnectingDevice = JNIEnv.GetMethodID (class_ref, "getConnectingDevice", "()Landroid/bluetooth/BluetoothDevice;");
                if (((object) this).GetType () == ThresholdType)
                    return global::Java.Lang.Object.GetObject<global::Android.Bluetooth.BluetoothDevice> (JNIEnv.CallObjectMethod (((global::Java.Lang.Object) this).Handle, id_getConnectingDevice), JniHandleOwnership.TransferLocalRef);
                else
                    return global::Java.Lang.Object.GetObject<global::Android.Bluetooth.BluetoothDevice> (JNIEnv.CallNonvirtualObjectMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getConnectingDevice", "()Landroid/bluetooth/BluetoothDevice;")), JniHandleOwnership.TransferLocalRef);
            }
        }
        
        /// <summary>
        /// Delegate cache for Java calls of getState.
        /// </summary>
        static Delegate cb_getState;
#pragma warning disable 0169
        static Delegate GetGetStateHandler ()
        {
            if (cb_getState == null)
                cb_getState = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetState);
            return cb_getState;
        }
        
        /// <summary>
        /// Java expects an int, so the managed enum is returned as its underlying value.
        /// </summary>
        static int n_GetState (IntPtr jnienv, IntPtr native__this)
        {
            global::Norvevia.BluetoothComponent.BluetoothDeviceConnector __this = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.BluetoothDeviceConnector> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // The cast only reinterprets the enum as its underlying int; it does not map or
            // validate the value.
            return (int) __this.State;
        }
#pragma warning restore 0169
        
        static IntPtr id_getState;
        public virtual unsafe global::Norvevia.BluetoothComponent.ConnectionState State {
            [global::Android.Runtime.Register ("getState", "()I", "GetGetStateHandler")]
            get {
                if (id_getState == IntPtr.Zero)
                    id_getState = JNIEnv.GetMethodID (class_ref, "getState", "()I");
                // The Java int is cast straight to ConnectionState without a range check. For
                // example, a Java value of 7 with no named member still comes back as
                // (ConnectionState)7.
                if (((object) this).GetType () == ThresholdType)
                    return (global::Norvevia.BluetoothComponent.ConnectionState) JNIEnv.CallIntMethod  (((global::Java.Lang.Object) this).Handle, id_getState);
                else
                    return (global::Norvevia.BluetoothComponent.ConnectionState) JNIEnv.CallNonvirtualIntMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getState", "()I"));
            }
        }
        
        /// <summary>
        /// Cache for the Java class reference. FindClass fills it through the ref argument on first
        /// use and returns the cached value afterwards.
        /// </summary>
        internal static IntPtr java_class_handle;
        /// <summary>
        /// Every method ID and constructor ID in this class is resolved against this reference.
        /// </summary>
        internal static IntPtr class_ref {
            get {
                return JNIEnv.FindClass ("com/norvevia/bluetoothcomponent/BluetoothDeviceConnector", ref java_class_handle);
            }
        }
        
        /// <summary>
        /// Together with ThresholdType, this decides in every call whether to dispatch virtually or
        /// nonvirtually.
        /// </summary>
        protected override IntPtr ThresholdClass {
            get { return class_ref; }
        }
        
        /// <summary>
        /// Compared with GetType() in each call. Any subclass makes the two differ and takes the
        /// nonvirtual path.
        /// </summary>
        protected override global::System.Type ThresholdType {
            get { return typeof (BluetoothDeviceConnector); }
        }
        
        /// <summary>
        /// Wraps a Java handle that already exists. The transfer argument says whether this wrapper
        /// takes over the reference.
        /// </summary>
        protected BluetoothDeviceConnector (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
        
        /// <summary>
        /// Constructor ID for the (BluetoothDevice, String) overload. It is used only when the
        /// instance is exactly this class.
        /// </summary>
        static IntPtr id_ctor_Landroid_bluetooth_BluetoothDevice_Ljava_lang_String_;
        
        /// <summary>
        /// Creates the Java object from a device and an end-of-line indicator string. The base call
        /// with IntPtr.Zero leaves the handle empty, so the body below can create one and attach
        /// it.
        /// </summary>
        [global::Android.Runtime.Register (".ctor", "(Landroid/bluetooth/BluetoothDevice;Ljava/lang/String;)V", "")]
        public unsafe BluetoothDeviceConnector (global::Android.Bluetooth.BluetoothDevice device, string endOfLineIndicator) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // A handle that is already attached means the Java object exists, so the body returns
            // instead of creating a second one.
            if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
                return;
            
            // The string becomes a Java local reference that is needed only during construction.
            // The finally block deletes it whether creation succeeds or throws.
            IntPtr native_endOfLineIndicator = JNIEnv.NewString (endOfLineIndicator);
            try {
                JValue* __args = stackalloc JValue [2];
                __args [0] = new JValue (device);
                __args [1] = new JValue (native_endOfLineIndicator);
                // For a C# subclass, the Java class is built from the managed type instead, so
                // that its Java-side overrides route back to the subclass. The cached constructor
                // ID of this class does not apply to that class.
                if (((object) this).GetType () != typeof (BluetoothDeviceConnector)) {
                    // StartCreateInstance yields the new object's handle, and SetHandle attaches
                    // it to this wrapper. Only then does FinishCreateInstance run the Java
                    // constructor, so the wrapper is registered before any constructor code can
                    // reach it.
                    SetHandle (
                            JNIEnv.StartCreateInstance (((object) this).GetType (), "(Landroid/bluetooth/BluetoothDevice;Ljava/lang/String;)V", __args),
                            JniHandleOwnership.TransferLocalRef);
                    JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "(Landroid/bluetooth/BluetoothDevice;Ljava/lang/String;)V", __args);
                    return;
                }
                
                // The ID of the Java constructor (<init>) is looked up once and cached for later
                // constructions of this exact class.
                if (id_ctor_Landroid_bluetooth_BluetoothDevice_Ljava_lang_String_ == IntPtr.Zero)
                    id_ctor_Landroid_bluetooth_BluetoothDevice_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Landroid/bluetooth/BluetoothDevice;Ljava/lang/String;)V");
                SetHandle (
                        JNIEnv.StartCreateInstance (class_ref, id_ctor_Landroid_bluetooth_BluetoothDevice_Ljava_lang_String_, __args),
                        JniHandleOwnership.TransferLocalRef);
                JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, class_ref, id_ctor_Landroid_bluetooth_BluetoothDevice_Ljava_lang_String_, __args);
            } finally {
                // Releases the local string reference made before the try block, on success and on
                // failure alike.
                JNIEnv.DeleteLocalRef (native_endOfLineIndicator);
                // Keeps the device wrapper reachable until construction has used its handle.
                GC.KeepAlive (device);
            }
        }
        
        /// <summary>
        /// Weak holder of the implementor behind the Connected event, handled the same way as the
        /// ConnectFailed holder.
        /// </summary>
        private global::System.WeakReference weak_implementor_SetOnConnectedListener;
        
        static IntPtr id_setOnConnectedListener_Lcom_norvevia_bluetoothcomponent_OnConnectedListener_;
        /// <summary>
        /// Marshals the listener the same way SetOnConnectFailedListener does. The Connected event
        /// registers its implementor through this method.
        /// </summary>
        [global::Android.Runtime.Register ("setOnConnectedListener", "(Lcom/norvevia/bluetoothcomponent/OnConnectedListener;)V", "GetSetOnConnectedListener_Lcom_norvevia_bluetoothcomponent_OnConnectedListener_Handler")]
        public virtual unsafe void SetOnConnectedListener (Norvevia.BluetoothComponent.IOnConnectedListener p0)
        {
            if (id_setOnConnectedListener_Lcom_norvevia_bluetoothcomponent_OnConnectedListener_ == IntPtr.Zero)
                id_setOnConnectedListener_Lcom_norvevia_bluetoothcomponent_OnConnectedListener_ = JNIEnv.GetMethodID (class_ref, "setOnConnectedListener", "(Lcom/norvevia/bluetoothcomponent/OnConnectedListener;)V");
            JValue* __args = stackalloc JValue [1];
            __args [0] = new JValue (p0);
            if (((object) this).GetType () == ThresholdType)
                JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_setOnConnectedListener_Lcom_norvevia_bluetoothcomponent_OnConnectedListener_, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setOnConnectedListener", "(Lcom/norvevia/bluetoothcomponent/OnConnectedListener;)V"), __args);
            // Keeps the listener alive across the Java call so its handle is not released
            // mid-call.
            GC.KeepAlive (p0);
        }
        
        /// <summary>
        /// Static delegate for Java calls of setOnConnectedListener, created once by the getter
        /// below.
        /// </summary>
        private static Delegate cb_setOnConnectedListener_Lcom_norvevia_bluetoothcomponent_OnConnectedListener_;
#pragma warning disable 0169
        private static Delegate GetSetOnConnectedListener_Lcom_norvevia_bluetoothcomponent_OnConnectedListener_Handler ()
        {
            if (cb_setOnConnectedListener_Lcom_norvevia_bluetoothcomponent_OnConnectedListener_ == null)
                cb_setOnConnectedListener_Lcom_norvevia_bluetoothcomponent_OnConnectedListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetOnConnectedListener_Lcom_norvevia_bluetoothcomponent_OnConnectedListener_);
            return cb_setOnConnectedListener_Lcom_norvevia_bluetoothcomponent_OnConnectedListener_;
        }
        
        /// <summary>
        /// Wraps the incoming handles without taking ownership and forwards to the virtual setter,
        /// so a C# override sees the call.
        /// </summary>
        private static void n_SetOnConnectedListener_Lcom_norvevia_bluetoothcomponent_OnConnectedListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            global::Norvevia.BluetoothComponent.BluetoothDeviceConnector __this = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.BluetoothDeviceConnector> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            global::Norvevia.BluetoothComponent.IOnConnectedListener p0 = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.IOnConnectedListener> (native_p0, JniHandleOwnership.DoNotTransfer);
            __this.SetOnConnectedListener (p0);
        }
#pragma warning restore 0169
        
        /// <summary>
        /// Delegate cache for Java calls of connect on a subclass's object.
        /// </summary>
        static Delegate cb_connect;
#pragma warning disable 0169
        static Delegate GetConnectHandler ()
        {
            if (cb_connect == null)
                cb_connect = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Connect);
            return cb_connect;
        }
        
        /// <summary>
        /// Forwards a Java-side connect call to the virtual Connect, so a C# override runs.
        /// </summary>
        static void n_Connect (IntPtr jnienv, IntPtr native__this)
        {
            global::Norvevia.BluetoothComponent.BluetoothDeviceConnector __this = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.BluetoothDeviceConnector> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.Connect ();
        }
#pragma warning restore 0169
        
        /// <summary>
        /// Method ID for connect, whose signature ()V takes no arguments.
        /// </summary>
        static IntPtr id_connect;
        /// <summary>
        /// There are no arguments and no return value, so no JValue array or KeepAlive is needed.
        /// The call goes straight to virtual or nonvirtual dispatch.
        /// </summary>
        [global::Android.Runtime.Register ("connect", "()V", "GetConnectHandler")]
        public virtual unsafe void Connect ()
        {
            if (id_connect == IntPtr.Zero)
                id_connect = JNIEnv.GetMethodID (class_ref, "connect", "()V");
            if (((object) this).GetType () == ThresholdType)
                JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_connect);
            else
                JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "connect", "()V"));
        }
        
        /// <summary>
        /// Delegate cache for Java calls of onConnected, which is part of the callback interface
        /// this class implements.
        /// </summary>
        static Delegate cb_onConnected_Landroid_bluetooth_BluetoothSocket_;
#pragma warning disable 0169
        static Delegate GetOnConnected_Landroid_bluetooth_BluetoothSocket_Handler ()
        {
            if (cb_onConnected_Landroid_bluetooth_BluetoothSocket_ == null)
                cb_onConnected_Landroid_bluetooth_BluetoothSocket_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnConnected_Landroid_bluetooth_BluetoothSocket_);
            return cb_onConnected_Landroid_bluetooth_BluetoothSocket_;
        }
        
        /// <summary>
        /// Lets a C# subclass override onConnected: Java's call arrives here and is forwarded to
        /// the virtual OnConnected.
        /// </summary>
        static void n_OnConnected_Landroid_bluetooth_BluetoothSocket_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            global::Norvevia.BluetoothComponent.BluetoothDeviceConnector __this = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.BluetoothDeviceConnector> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // The socket is wrapped without taking ownership of the reference Java passed in.
            global::Android.Bluetooth.BluetoothSocket p0 = global::Java.Lang.Object.GetObject<global::Android.Bluetooth.BluetoothSocket> (native_p0, JniHandleOwnership.DoNotTransfer);
            __this.OnConnected (p0);
        }
#pragma warning restore 0169
        
        /// <summary>
        /// Method ID for onConnected(BluetoothSocket), cached after the first lookup.
        /// </summary>
        static IntPtr id_onConnected_Landroid_bluetooth_BluetoothSocket_;
        /// <summary>
        /// Implements ICreateBluetoothSocketThreadCallback. Calling it from C# runs the Java
        /// implementation with the given socket.
        /// </summary>
        [global::Android.Runtime.Register ("onConnected", "(Landroid/bluetooth/BluetoothSocket;)V", "GetOnConnected_Landroid_bluetooth_BluetoothSocket_Handler")]
        public virtual unsafe void OnConnected (global::Android.Bluetooth.BluetoothSocket p0)
        {
            if (id_onConnected_Landroid_bluetooth_BluetoothSocket_ == IntPtr.Zero)
                id_onConnected_Landroid_bluetooth_BluetoothSocket_ = JNIEnv.GetMethodID (class_ref, "onConnected", "(Landroid/bluetooth/BluetoothSocket;)V");
            JValue* __args = stackalloc JValue [1];
            __args [0] = new JValue (p0);
            if (((object) this).GetType () == ThresholdType)
                JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onConnected_Landroid_bluetooth_BluetoothSocket_, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "onConnected", "(Landroid/bluetooth/BluetoothSocket;)V"), __args);
            // Keeps the socket wrapper reachable until the Java call returns.
            GC.KeepAlive (p0);
        }
        
        /// <summary>
        /// Delegate cache for Java calls of onConnectionFailed, with a (String, Exception)
        /// signature.
        /// </summary>
        static Delegate cb_onConnectionFailed_Ljava_lang_String_Ljava_lang_Exception_;
#pragma warning disable 0169
        static Delegate GetOnConnectionFailed_Ljava_lang_String_Ljava_lang_Exception_Handler ()
        {
            if (cb_onConnectionFailed_Ljava_lang_String_Ljava_lang_Exception_ == null)
                cb_onConnectionFailed_Ljava_lang_String_Ljava_lang_Exception_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_OnConnectionFailed_Ljava_lang_String_Ljava_lang_Exception_);
            return cb_onConnectionFailed_Ljava_lang_String_Ljava_lang_Exception_;
        }
        
        static void n_OnConnectionFailed_Ljava_lang_String_Ljava_lang_Exception_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
        {
            global::Norvevia.BluetoothComponent.BluetoothDeviceConnector __this = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.BluetoothDeviceConnector> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // JNIEnv.GetString copies the Java string into a C# string, and the Java reference
            // stays owned by the caller.
            string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
            // The exception is wrapped as a Java.Lang.Exception without taking ownership of its
            // reference.
            global::Java.Lang.Exception p1 = global::Java.Lang.Object.GetObject<global::Java.Lang.Exception> (native_p1, JniHandleOwnership.DoNotTransfer);
            __this.OnConnectionFailed (p0, p1);
        }
#pragma warning restore 0169
        
        static IntPtr id_onConnectionFailed_Ljava_lang_String_Ljava_lang_Exception_;
        /// <summary>
        /// Takes a message string and a Java exception. Only the string needs a new Java reference;
        /// the exception already has a handle.
        /// </summary>
        [global::Android.Runtime.Register ("onConnectionFailed", "(Ljava/lang/String;Ljava/lang/Exception;)V", "GetOnConnectionFailed_Ljava_lang_String_Ljava_lang_Exception_Handler")]
        public virtual unsafe void OnConnectionFailed (string p0, global::Java.Lang.Exception p1)
        {
            if (id_onConnectionFailed_Ljava_lang_String_Ljava_lang_Exception_ == IntPtr.Zero)
                id_onConnectionFailed_Ljava_lang_String_Ljava_lang_Exception_ = JNIEnv.GetMethodID (class_ref, "onConnectionFailed", "(Ljava/lang/String;Ljava/lang/Exception;)V");
            // The Java string is created before the try block, so the finally block deletes a
            // reference that surely exists.
            IntPtr native_p0 = JNIEnv.NewString (p0);
            try {
                JValue* __args = stackalloc JValue [2];
                __args [0] = new JValue (native_p0);
                __args [1] = new JValue (p1);
                if (((object) this).GetType () == ThresholdType)
                    JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onConnectionFailed_Ljava_lang_String_Ljava_lang_Exception_, __args);
                else
                    JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "onConnectionFailed", "(Ljava/lang/String;Ljava/lang/Exception;)V"), __args);
            } finally {
                // Deletes the message's local reference even if the Java call throws, and keeps
                // the exception wrapper alive until after the call.
                JNIEnv.DeleteLocalRef (native_p0);
                GC.KeepAlive (p1);
            }
        }
        
        /// <summary>
        /// Weak holder of the implementor behind the Disconnected event.
        /// </summary>
        private global::System.WeakReference weak_implementor_SetOnDisconnectListener;
        
        static IntPtr id_setOnDisconnectListener_Lcom_norvevia_bluetoothcomponent_OnDisconnectListener_;
        /// <summary>
        /// Marshals the listener the same way as the other setters. The Disconnected event calls it
        /// with its implementor, or with null to clear it.
        /// </summary>
        [global::Android.Runtime.Register ("setOnDisconnectListener", "(Lcom/norvevia/bluetoothcomponent/OnDisconnectListener;)V", "GetSetOnDisconnectListener_Lcom_norvevia_bluetoothcomponent_OnDisconnectListener_Handler")]
        public virtual unsafe void SetOnDisconnectListener (Norvevia.BluetoothComponent.IOnDisconnectListener p0)
        {
            if (id_setOnDisconnectListener_Lcom_norvevia_bluetoothcomponent_OnDisconnectListener_ == IntPtr.Zero)
                id_setOnDisconnectListener_Lcom_norvevia_bluetoothcomponent_OnDisconnectListener_ = JNIEnv.GetMethodID (class_ref, "setOnDisconnectListener", "(Lcom/norvevia/bluetoothcomponent/OnDisconnectListener;)V");
            JValue* __args = stackalloc JValue [1];
            __args [0] = new JValue (p0);
            if (((object) this).GetType () == ThresholdType)
                JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_setOnDisconnectListener_Lcom_norvevia_bluetoothcomponent_OnDisconnectListener_, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setOnDisconnectListener", "(Lcom/norvevia/bluetoothcomponent/OnDisconnectListener;)V"), __args);
            // Keeps the listener reachable until Java has taken it.
            GC.KeepAlive (p0);
        }
        
        private static Delegate cb_setOnDisconnectListener_Lcom_norvevia_bluetoothcomponent_OnDisconnectListener_;
#pragma warning disable 0169
        private static Delegate GetSetOnDisconnectListener_Lcom_norvevia_bluetoothcomponent_OnDisconnectListener_Handler ()
        {
            if (cb_setOnDisconnectListener_Lcom_norvevia_bluetoothcomponent_OnDisconnectListener_ == null)
                cb_setOnDisconnectListener_Lcom_norvevia_bluetoothcomponent_OnDisconnectListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetOnDisconnectListener_Lcom_norvevia_bluetoothcomponent_OnDisconnectListener_);
            return cb_setOnDisconnectListener_Lcom_norvevia_bluetoothcomponent_OnDisconnectListener_;
        }
        
        /// <summary>
        /// Forwards Java's setOnDisconnectListener call on a subclass's object to the virtual
        /// managed setter.
        /// </summary>
        private static void n_SetOnDisconnectListener_Lcom_norvevia_bluetoothcomponent_OnDisconnectListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            global::Norvevia.BluetoothComponent.BluetoothDeviceConnector __this = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.BluetoothDeviceConnector> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            global::Norvevia.BluetoothComponent.IOnDisconnectListener p0 = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.IOnDisconnectListener> (native_p0, JniHandleOwnership.DoNotTransfer);
            __this.SetOnDisconnectListener (p0);
        }
#pragma warning restore 0169
        
        /// <summary>
        /// Weak holder of the implementor behind the LineReceived event.
        /// </summary>
        private global::System.WeakReference weak_implementor_SetOnLineReceivedListener;
        
        static IntPtr id_setOnLineReceivedListener_Lcom_norvevia_bluetoothcomponent_OnLineReceivedListener_;
        /// <summary>
        /// Registers the Java listener used for received lines. The LineReceived event manages it
        /// through this method.
        /// </summary>
        [global::Android.Runtime.Register ("setOnLineReceivedListener", "(Lcom/norvevia/bluetoothcomponent/OnLineReceivedListener;)V", "GetSetOnLineReceivedListener_Lcom_norvevia_bluetoothcomponent_OnLineReceivedListener_Handler")]
        public virtual unsafe void SetOnLineReceivedListener (Norvevia.BluetoothComponent.IOnLineReceivedListener p0)
        {
            if (id_setOnLineReceivedListener_Lcom_norvevia_bluetoothcomponent_OnLineReceivedListener_ == IntPtr.Zero)
                id_setOnLineReceivedListener_Lcom_norvevia_bluetoothcomponent_OnLineReceivedListener_ = JNIEnv.GetMethodID (class_ref, "setOnLineReceivedListener", "(Lcom/norvevia/bluetoothcomponent/OnLineReceivedListener;)V");
            JValue* __args = stackalloc JValue [1];
            __args [0] = new JValue (p0);
            if (((object) this).GetType () == ThresholdType)
                JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_setOnLineReceivedListener_Lcom_norvevia_bluetoothcomponent_OnLineReceivedListener_, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setOnLineReceivedListener", "(Lcom/norvevia/bluetoothcomponent/OnLineReceivedListener;)V"), __args);
            // Keeps the listener wrapper alive across the JNI call.
            GC.KeepAlive (p0);
        }
        
        private static Delegate cb_setOnLineReceivedListener_Lcom_norvevia_bluetoothcomponent_OnLineReceivedListener_;
#pragma warning disable 0169
        private static Delegate GetSetOnLineReceivedListener_Lcom_norvevia_bluetoothcomponent_OnLineReceivedListener_Handler ()
        {
            if (cb_setOnLineReceivedListener_Lcom_norvevia_bluetoothcomponent_OnLineReceivedListener_ == null)
                cb_setOnLineReceivedListener_Lcom_norvevia_bluetoothcomponent_OnLineReceivedListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetOnLineReceivedListener_Lcom_norvevia_bluetoothcomponent_OnLineReceivedListener_);
            return cb_setOnLineReceivedListener_Lcom_norvevia_bluetoothcomponent_OnLineReceivedListener_;
        }
        
        /// <summary>
        /// Forwards a Java-side setOnLineReceivedListener call to the virtual setter, so a C#
        /// override runs.
        /// </summary>
        private static void n_SetOnLineReceivedListener_Lcom_norvevia_bluetoothcomponent_OnLineReceivedListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            global::Norvevia.BluetoothComponent.BluetoothDeviceConnector __this = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.BluetoothDeviceConnector> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            global::Norvevia.BluetoothComponent.IOnLineReceivedListener p0 = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.IOnLineReceivedListener> (native_p0, JniHandleOwnership.DoNotTransfer);
            __this.SetOnLineReceivedListener (p0);
        }
#pragma warning restore 0169
        
        /// <summary>
        /// Delegate cache for Java calls of stop.
        /// </summary>
        static Delegate cb_stop;
#pragma warning disable 0169
        static Delegate GetStopHandler ()
        {
            if (cb_stop == null)
                cb_stop = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Stop);
            return cb_stop;
        }
        
        /// <summary>
        /// Forwards Java's stop call to the virtual Stop, so a subclass override runs.
        /// </summary>
        static void n_Stop (IntPtr jnienv, IntPtr native__this)
        {
            global::Norvevia.BluetoothComponent.BluetoothDeviceConnector __this = global::Java.Lang.Object.GetObject<global::Norvevia.BluetoothComponent.BluetoothDeviceConnector> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.Stop ();
        }
#pragma warning restore 0169
        
        /// <summary>
        /// Method ID for stop, resolved once against class_ref.
        /// </summary>
        static IntPtr id_stop;
        /// <summary>
        /// Has no arguments and no result, like Connect. Only the dispatch choice between virtual
        /// and nonvirtual applies.
        /// </summary>
        [global::Android.Runtime.Register ("stop", "()V", "GetStopHandler")]
        public virtual unsafe void Stop ()
        {
            if (id_stop == IntPtr.Zero)
                id_stop = JNIEnv.GetMethodID (class_ref, "stop", "()V");
            if (((object) this).GetType () == ThresholdType)
                JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_stop);
            else
                JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "stop", "()V"));
        }
        
        /// <summary>
        /// Adding the first handler creates an implementor and registers it through
        /// SetOnConnectFailedListener. Later handlers are only added to that implementor's Handler.
        /// </summary>
        public event global::System.EventHandler<global::Norvevia.BluetoothComponent.ConnectFailedEventArgs> ConnectFailed {
            add {
                global::Java.Interop.EventHelper.AddEventHandler<global::Norvevia.BluetoothComponent.IOnConnectFailedListener, global::Norvevia.BluetoothComponent.IOnConnectFailedListenerImplementor>(
                        ref weak_implementor_SetOnConnectFailedListener,
                        __CreateIOnConnectFailedListenerImplementor,
                        SetOnConnectFailedListener,
                        (__h) => __h.Handler += value);
            }
            remove {
                // Removes the handler from the implementor. Once __IsEmpty reports no handlers
                // left, it calls SetOnConnectFailedListener(null). The __v argument is ignored, so
                // clearing always passes null.
                global::Java.Interop.EventHelper.RemoveEventHandler<global::Norvevia.BluetoothComponent.IOnConnectFailedListener, global::Norvevia.BluetoothComponent.IOnConnectFailedListenerImplementor>(
                        ref weak_implementor_SetOnConnectFailedListener,
                        global::Norvevia.BluetoothComponent.IOnConnectFailedListenerImplementor.__IsEmpty,
                        __v => SetOnConnectFailedListener (null),
                        (__h)   => __h.Handler -= value);
            }
        }
        
        /// <summary>
        /// Factory that EventHelper calls when no live implementor is held for ConnectFailed. Each
        /// call makes a new one.
        /// </summary>
        global::Norvevia.BluetoothComponent.IOnConnectFailedListenerImplementor __CreateIOnConnectFailedListenerImplementor ()
        {
            return new global::Norvevia.BluetoothComponent.IOnConnectFailedListenerImplementor ();
        }

        /// <summary>
        /// Uses plain EventHandler, so its handlers receive no event-specific arguments.
        /// Registration and clearing work as in ConnectFailed.
        /// </summary>
        public event global::System.EventHandler Connected {
            add {
                global::Java.Interop.EventHelper.AddEventHandler<global::Norvevia.BluetoothComponent.IOnConnectedListener, global::Norvevia.BluetoothComponent.IOnConnectedListenerImplementor>(
                        ref weak_implementor_SetOnConnectedListener,
                        __CreateIOnConnectedListenerImplementor,
                        SetOnConnectedListener,
                        (__h) => __h.Handler += value);
            }
            remove {
                global::Java.Interop.EventHelper.RemoveEventHandler<global::Norvevia.BluetoothComponent.IOnConnectedListener, global::Norvevia.BluetoothComponent.IOnConnectedListenerImplementor>(
                        ref weak_implementor_SetOnConnectedListener,
                        global::Norvevia.BluetoothComponent.IOnConnectedListenerImplementor.__IsEmpty,
                        __v => SetOnConnectedListener (null),
                        (__h)   => __h.Handler -= value);
            }
        }
        
        /// <summary>
        /// Makes a new Connected implementor for EventHelper to register.
        /// </summary>
        global::Norvevia.BluetoothComponent.IOnConnectedListenerImplementor __CreateIOnConnectedListenerImplementor ()
        {
            return new global::Norvevia.BluetoothComponent.IOnConnectedListenerImplementor ();
        }

        /// <summary>
        /// Handlers receive DisconnectEventArgs. The implementor is registered through
        /// SetOnDisconnectListener and cleared with null after the last handler is removed.
        /// </summary>
        public event global::System.EventHandler<global::Norvevia.BluetoothComponent.DisconnectEventArgs> Disconnected {
            add {
                global::Java.Interop.EventHelper.AddEventHandler<global::Norvevia.BluetoothComponent.IOnDisconnectListener, global::Norvevia.BluetoothComponent.IOnDisconnectListenerImplementor>(
                        ref weak_implementor_SetOnDisconnectListener,
                        __CreateIOnDisconnectListenerImplementor,
                        SetOnDisconnectListener,
                        (__h) => __h.Handler += value);
            }
            remove {
                global::Java.Interop.EventHelper.RemoveEventHandler<global::Norvevia.BluetoothComponent.IOnDisconnectListener, global::Norvevia.BluetoothComponent.IOnDisconnectListenerImplementor>(
                        ref weak_implementor_SetOnDisconnectListener,
                        global::Norvevia.BluetoothComponent.IOnDisconnectListenerImplementor.__IsEmpty,
                        __v => SetOnDisconnectListener (null),
                        (__h)   => __h.Handler -= value);
            }
        }
        
        /// <summary>
        /// Makes a new Disconnected implementor when none is held.
        /// </summary>
        global::Norvevia.BluetoothComponent.IOnDisconnectListenerImplementor __CreateIOnDisconnectListenerImplementor ()
        {
            return new global::Norvevia.BluetoothComponent.IOnDisconnectListenerImplementor ();
        }

        /// <summary>
        /// Handlers receive LineReceivedEventArgs. The first handler added registers an implementor
        /// through SetOnLineReceivedListener.
        /// </summary>
        public event global::System.EventHandler<global::Norvevia.BluetoothComponent.LineReceivedEventArgs> LineReceived {
            add {
                global::Java.Interop.EventHelper.AddEventHandler<global::Norvevia.BluetoothComponent.IOnLineReceivedListener, global::Norvevia.BluetoothComponent.IOnLineReceivedListenerImplementor>(
                        ref weak_implementor_SetOnLineReceivedListener,
                        __CreateIOnLineReceivedListenerImplementor,
                        SetOnLineReceivedListener,
                        (__h) => __h.Handler += value);
            }
            remove {
                // Clearing passes null to SetOnLineReceivedListener once the implementor has no
                // handlers left.
                global::Java.Interop.EventHelper.RemoveEventHandler<global::Norvevia.BluetoothComponent.IOnLineReceivedListener, global::Norvevia.BluetoothComponent.IOnLineReceivedListenerImplementor>(
                        ref weak_implementor_SetOnLineReceivedListener,
                        global::Norvevia.BluetoothComponent.IOnLineReceivedListenerImplementor.__IsEmpty,
                        __v => SetOnLineReceivedListener (null),
                        (__h)   => __h.Handler -= value);
            }
        }
        
        /// <summary>
        /// Makes a new LineReceived implementor for EventHelper.
        /// </summary>
        global::Norvevia.BluetoothComponent.IOnLineReceivedListenerImplementor __CreateIOnLineReceivedListenerImplementor ()
        {
            return new global::Norvevia.BluetoothComponent.IOnLineReceivedListenerImplementor ();
        }

        /// <summary>
        /// Nested Handler type mapped to an existing Java class. It exposes only the protected
        /// handle constructor, so C# code cannot create a new Java instance through it, only wrap
        /// an existing one or derive from it.
        /// </summary>
        [global::Android.Runtime.Register ("com/norvevia/bluetoothcomponent/BluetoothDeviceConnector$BluetoothConnectionHandler", DoNotGenerateAcw=true)]
        public class BluetoothConnectionHandler : global::Android.OS.Handler {
            protected BluetoothConnectionHandler (global::System.IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
        }
    }
}
