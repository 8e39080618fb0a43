// Stand-in for the Android host (Mono.Android): JNIEnv, the JNI calls of generated binding code, answered in-process.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Android.Runtime
{
    /// <summary>
    /// There is no JVM here. Every handle names one entry of a table: a class, a method id, a string
    /// or a Java object (with its managed peer, if any). A method call is dispatched by class name,
    /// method name and signature to a handler that a managed stand-in of that Java class registered
    /// with RegisterMethod, trying the object's own class first, then the classes and interfaces its
    /// peer's managed type is registered for. A call no handler serves reaches a managed listener's
    /// implementation of a bound interface method (as Android's callable wrapper), else does
    /// nothing and returns the default value. A managed peer is held weakly, as only Java's
    /// references keep it alive: a handler that keeps an object argument past the call takes a
    /// global reference (NewGlobalRef), as JNI code must, and drops it with DeleteGlobalRef.
    /// </summary>
    public static partial class JNIEnv
    {
        /// <summary>
        /// A managed stand-in of one Java method; "&lt;init&gt;" is the constructor. self is the
        /// object's handle; object arguments and results are handles (see JValue.Handle).
        /// </summary>
        public delegate JValue JavaMethod(IntPtr self, JValue[] args);

        private sealed class JavaClass
        {
            public string Name;
        }

        private sealed class MethodId
        {
            public string Name;
            public string Signature;
        }

        private sealed class JavaInstance
        {
            public string ClassName;
            public WeakReference<IJavaObject> Peer;
            public IJavaObject PinnedPeer;
            public int GlobalRefs;
        }

        private static readonly object _lock = new object();
        private static readonly Dictionary<IntPtr, object> _refs = new Dictionary<IntPtr, object>();
        private static readonly Dictionary<string, IntPtr> _classes = new Dictionary<string, IntPtr>();
        private static readonly Dictionary<string, IntPtr> _methodIds = new Dictionary<string, IntPtr>();
        private static readonly Dictionary<string, JavaMethod> _methods = new Dictionary<string, JavaMethod>();
        private static long _lastHandle;

        /// <summary>
        /// Plugs in the managed stand-in of a Java method, e.g. ("com/x/Y", "connect", "()V", ...).
        /// </summary>
        public static void RegisterMethod(string className, string name, string signature, JavaMethod method)
        {
            lock (_lock)
                _methods[className + "." + name + signature] = method;
        }

        /// <summary>
        /// Creates a Java object of the class without running a constructor, as JNI's AllocObject.
        /// </summary>
        public static IntPtr AllocObject(string jniClassName)
        {
            return NewRef(new JavaInstance { ClassName = jniClassName });
        }

        public static IntPtr FindClass(string classname)
        {
            lock (_lock)
            {
                if (!_classes.TryGetValue(classname, out var handle))
                    _classes[classname] = handle = NewRefLocked(new JavaClass { Name = classname });
                return handle;
            }
        }

        public static IntPtr FindClass(string classname, ref IntPtr cachedJniClassHandle)
        {
            if (cachedJniClassHandle == IntPtr.Zero)
                cachedJniClassHandle = FindClass(classname);
            return cachedJniClassHandle;
        }

        /// <summary>
        /// Ids are shared by name and signature; the class is chosen at call time from the object.
        /// </summary>
        public static IntPtr GetMethodID(IntPtr kls, string name, string signature)
        {
            lock (_lock)
            {
                var key = name + signature;
                if (!_methodIds.TryGetValue(key, out var handle))
                    _methodIds[key] = handle = NewRefLocked(new MethodId { Name = name, Signature = signature });
                return handle;
            }
        }

        public static IntPtr GetObjectClass(IntPtr jobject)
        {
            var name = ClassNameOf(jobject);
            return name == null ? IntPtr.Zero : FindClass(name);
        }

        public static string GetClassNameFromInstance(IntPtr jobject)
        {
            return ClassNameOf(jobject)?.Replace('/', '.');
        }

        public static bool IsInstanceOf(IntPtr obj, IntPtr clazz)
        {
            var name = (Target(clazz) as JavaClass)?.Name;
            return name != null && ClassChain(obj).Contains(name);
        }

        public static IntPtr NewString(string text)
        {
            return text == null ? IntPtr.Zero : NewRef(text);
        }

        public static string GetString(IntPtr value, JniHandleOwnership transfer)
        {
            var text = Target(value) as string;
            if (transfer != JniHandleOwnership.DoNotTransfer)
                DeleteLocalRef(value);
            return text;
        }

        /// <summary>
        /// Handles of classes and objects stand for the things themselves, so a new reference is the
        /// same handle; while an object has global references its managed peer is kept alive.
        /// </summary>
        public static IntPtr NewGlobalRef(IntPtr jobject)
        {
            if (Target(jobject) is JavaInstance instance)
            {
                lock (_lock)
                {
                    instance.GlobalRefs++;
                    instance.PinnedPeer = PeerOf(instance);
                }
            }
            return jobject;
        }

        /// <summary>
        /// Only string handles are freed: NewString makes a new one for every call.
        /// </summary>
        public static void DeleteLocalRef(IntPtr jobject)
        {
            lock (_lock)
            {
                if (_refs.TryGetValue(jobject, out var target) && target is string)
                    _refs.Remove(jobject);
            }
        }

        public static void DeleteGlobalRef(IntPtr jobject)
        {
            if (Target(jobject) is JavaInstance instance)
            {
                lock (_lock)
                {
                    if (--instance.GlobalRefs <= 0)
                        instance.PinnedPeer = null;
                }
            }
            DeleteLocalRef(jobject);
        }

        public static IntPtr ToLocalJniHandle(IJavaObject value)
        {
            return value == null ? IntPtr.Zero : value.Handle;
        }

        public static IntPtr StartCreateInstance(Type type, string jniCtorSignature, params JValue[] constructorParameters)
        {
            return AllocObject(JavaClassNameOf(type));
        }

        public static unsafe IntPtr StartCreateInstance(Type type, string jniCtorSignature, JValue* constructorParameters)
        {
            return AllocObject(JavaClassNameOf(type));
        }

        public static IntPtr StartCreateInstance(string jniClassName, string jniCtorSignature, params JValue[] constructorParameters)
        {
            return AllocObject(jniClassName);
        }

        public static IntPtr StartCreateInstance(IntPtr jniClass, IntPtr constructorId, params JValue[] constructorParameters)
        {
            return AllocObject(((JavaClass)Target(jniClass)).Name);
        }

        public static unsafe IntPtr StartCreateInstance(IntPtr jniClass, IntPtr constructorId, JValue* constructorParameters)
        {
            return AllocObject(((JavaClass)Target(jniClass)).Name);
        }

        public static void FinishCreateInstance(IntPtr instance, string jniCtorSignature, params JValue[] constructorParameters)
        {
            Invoke(instance, IntPtr.Zero, "<init>", jniCtorSignature, constructorParameters);
        }

        public static unsafe void FinishCreateInstance(IntPtr instance, string jniCtorSignature, JValue* constructorParameters)
        {
            Invoke(instance, IntPtr.Zero, "<init>", jniCtorSignature, ToArray(constructorParameters, jniCtorSignature));
        }

        public static void FinishCreateInstance(IntPtr instance, IntPtr jniClass, IntPtr constructorId, params JValue[] constructorParameters)
        {
            Call(instance, jniClass, constructorId, constructorParameters);
        }

        public static unsafe void FinishCreateInstance(IntPtr instance, IntPtr jniClass, IntPtr constructorId, JValue* constructorParameters)
        {
            Call(instance, jniClass, constructorId, constructorParameters);
        }

        public static void CallVoidMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms)
        {
            Call(jobject, IntPtr.Zero, jmethod, parms);
        }

        public static unsafe void CallVoidMethod(IntPtr jobject, IntPtr jmethod, JValue* parms)
        {
            Call(jobject, IntPtr.Zero, jmethod, parms);
        }

        public static void CallNonvirtualVoidMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, params JValue[] parms)
        {
            Call(jobject, jclass, jmethod, parms);
        }

        public static unsafe void CallNonvirtualVoidMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms)
        {
            Call(jobject, jclass, jmethod, parms);
        }

        public static int CallIntMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms)
        {
            return Call(jobject, IntPtr.Zero, jmethod, parms).Int32;
        }

        public static unsafe int CallIntMethod(IntPtr jobject, IntPtr jmethod, JValue* parms)
        {
            return Call(jobject, IntPtr.Zero, jmethod, parms).Int32;
        }

        public static int CallNonvirtualIntMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, params JValue[] parms)
        {
            return Call(jobject, jclass, jmethod, parms).Int32;
        }

        public static IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms)
        {
            return Call(jobject, IntPtr.Zero, jmethod, parms).Handle;
        }

        public static unsafe IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod, JValue* parms)
        {
            return Call(jobject, IntPtr.Zero, jmethod, parms).Handle;
        }

        public static IntPtr CallNonvirtualObjectMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, params JValue[] parms)
        {
            return Call(jobject, jclass, jmethod, parms).Handle;
        }

        internal static IJavaObject PeerOf(IntPtr handle)
        {
            return Target(handle) is JavaInstance instance ? PeerOf(instance) : null;
        }

        private static IJavaObject PeerOf(JavaInstance instance)
        {
            return instance.Peer != null && instance.Peer.TryGetTarget(out var peer) ? peer : null;
        }

        internal static string ClassNameOf(IntPtr handle)
        {
            return (Target(handle) as JavaInstance)?.ClassName;
        }

        /// <summary>
        /// Binds the managed peer to its Java object, so the handle finds it again (GetObject); null
        /// unbinds it.
        /// </summary>
        internal static void SetPeer(IntPtr handle, IJavaObject peer)
        {
            if (Target(handle) is JavaInstance instance)
            {
                lock (_lock)
                {
                    instance.Peer = peer == null ? null : new WeakReference<IJavaObject>(peer);
                    instance.PinnedPeer = instance.GlobalRefs > 0 ? peer : null;
                }
            }
        }

        /// <summary>
        /// The Java class a managed type stands for: its [Register] name, else a made-up name for a
        /// managed subclass, as the callable wrapper Android generates for it.
        /// </summary>
        internal static string JavaClassNameOf(Type type)
        {
            return type.GetCustomAttribute<RegisterAttribute>(false)?.Name ?? "mono/" + type.FullName.Replace('.', '/');
        }

        private static unsafe JValue Call(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms)
        {
            var method = (MethodId)Target(jmethod);
            return Invoke(jobject, jclass, method.Name, method.Signature, ToArray(parms, method.Signature));
        }

        private static JValue Call(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue[] parms)
        {
            var method = (MethodId)Target(jmethod);
            return Invoke(jobject, jclass, method.Name, method.Signature, parms);
        }

        /// <summary>
        /// A non-virtual call (jclass given) looks in that class first; otherwise the object's
        /// own class comes first, as virtual dispatch does.
        /// </summary>
        private static JValue Invoke(IntPtr jobject, IntPtr jclass, string name, string signature, JValue[] args)
        {
            var classes = ClassChain(jobject);
            if (Target(jclass) is JavaClass given)
                classes.Insert(0, given.Name);
            JavaMethod method = null;
            lock (_lock)
            {
                foreach (var className in classes)
                {
                    if (_methods.TryGetValue(className + "." + name + signature, out method))
                        break;
                }
            }
            if (method == null && jclass == IntPtr.Zero)
                method = ManagedImplementation(PeerOf(jobject), name, signature);
            return method == null ? default : method(jobject, args ?? Array.Empty<JValue>());
        }

        /// <summary>
        /// What Android's callable wrapper does for a managed class implementing a bound Java
        /// interface (a listener): Java's call reaches the managed method through the connector
        /// named in the interface method's [Register] (its n_ callback). Only for managed classes:
        /// bindings and invokers are Java's own objects (DoNotGenerateAcw).
        /// </summary>
        private static JavaMethod ManagedImplementation(IJavaObject peer, string name, string signature)
        {
            var type = peer?.GetType();
            if (type == null || type.GetCustomAttribute<RegisterAttribute>(false)?.DoNotGenerateAcw == true)
                return null;
            foreach (var iface in type.GetInterfaces())
            {
                foreach (var m in iface.GetMethods())
                {
                    var register = m.GetCustomAttribute<RegisterAttribute>(false);
                    if (register == null || register.Name != name || register.Signature != signature || string.IsNullOrEmpty(register.Connector))
                        continue;
                    var connector = register.Connector.Split(new[] { ':' }, 2);
                    var owner = connector.Length < 2 ? iface
                        : Type.GetType(connector[1]) ?? iface.Assembly.GetType(connector[1].Split(',')[0].Trim(), true);
                    var callback = (Delegate)owner.GetMethod(connector[0], BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, null);
                    var parameters = callback.Method.GetParameters();
                    return (self, args) =>
                    {
                        var values = new object[parameters.Length];
                        values[0] = IntPtr.Zero;
                        values[1] = self;
                        for (var i = 2; i < values.Length; i++)
                        {
                            var t = parameters[i].ParameterType;
                            var arg = i - 2 < args.Length ? args[i - 2] : default;
                            values[i] = t == typeof(int) ? arg.Int32 : t == typeof(bool) ? arg.Boolean : t == typeof(long) ? arg.Int64 : (object)arg.Handle;
                        }
                        object result;
                        try
                        {
                            result = callback.DynamicInvoke(values);
                        }
                        catch (TargetInvocationException e) when (e.InnerException != null)
                        {
                            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                            throw;
                        }
                        return result is IntPtr h ? new JValue(h) : result is int n ? new JValue(n) : result is bool b ? new JValue(b) : result is long l ? new JValue(l) : default;
                    };
                }
            }
            return null;
        }

        private static List<string> ClassChain(IntPtr jobject)
        {
            var chain = new List<string>();
            if (!(Target(jobject) is JavaInstance instance))
                return chain;
            chain.Add(instance.ClassName);
            var peer = PeerOf(instance);
            if (peer != null)
            {
                var type = peer.GetType();
                foreach (var t in type.GetInterfaces())
                    AddRegisteredName(chain, t);
                for (; type != null; type = type.BaseType)
                    AddRegisteredName(chain, type);
            }
            return chain;
        }

        private static void AddRegisteredName(List<string> chain, Type type)
        {
            var name = type.GetCustomAttribute<RegisterAttribute>(false)?.Name;
            if (name != null && !chain.Contains(name))
                chain.Add(name);
        }

        /// <summary>
        /// The number of arguments is read off the signature, e.g. "(Ljava/lang/String;I)V" has 2.
        /// </summary>
        private static unsafe JValue[] ToArray(JValue* parms, string signature)
        {
            var count = 0;
            for (var i = signature.IndexOf('(') + 1; signature[i] != ')'; i++, count++)
            {
                while (signature[i] == '[')
                    i++;
                if (signature[i] == 'L')
                    i = signature.IndexOf(';', i);
            }
            var args = new JValue[count];
            for (var i = 0; i < count && parms != null; i++)
                args[i] = parms[i];
            return args;
        }

        private static object Target(IntPtr handle)
        {
            lock (_lock)
                return handle != IntPtr.Zero && _refs.TryGetValue(handle, out var target) ? target : null;
        }

        private static IntPtr NewRef(object target)
        {
            lock (_lock)
                return NewRefLocked(target);
        }

        private static IntPtr NewRefLocked(object target)
        {
            var handle = (IntPtr)(++_lastHandle);
            _refs[handle] = target;
            return handle;
        }
    }
}
