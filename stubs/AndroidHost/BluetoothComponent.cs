// Stand-in for the Java library behind 004's binding (com.norvevia.bluetoothcomponent, not an Android type): it answers
// the binding's JNI calls (JNIEnv.RegisterMethod) and talks to the stand-in Bluetooth scanners. A BluetoothDeviceConnector
// connects on a thread of its own (CreateBluetoothSocketThread), which calls the connected or connect-failed listener;
// a connection thread then reads what the scanner sends, cuts it after each end-of-line text and hands each line, and a
// lost connection, to the connector's Handler on the main looper, which calls the line-received (disconnect) listener.
// stop() closes the connection without a callback. The host pairs a scanner (AddDevice), makes it send (SendLine) and
// takes it out of range (SwitchOff).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Runtime;
using Application = Android.App.Application;

namespace AndroidHost
{
    public static class BluetoothComponent
    {
        private const string Package = "com/norvevia/bluetoothcomponent/";
        private const string Info = "L" + Package + "BluetoothDeviceInfo;";
        private const int NotConnected = 0;
        private const int Connecting = 1;
        private const int Connected = 2;

        private static readonly object Gate = new object();
        private static readonly Dictionary<IntPtr, Connector> Connectors = new Dictionary<IntPtr, Connector>();
        private static readonly Dictionary<IntPtr, BluetoothDevice> Infos = new Dictionary<IntPtr, BluetoothDevice>();
        private static readonly HashSet<string> InRange = new HashSet<string>();
        private static bool installed;

        /// <summary>Registers the Java methods the binding calls (once per process).</summary>
        public static void Install()
        {
            lock (Gate)
            {
                if (installed)
                {
                    return;
                }

                installed = true;
            }

            var connector = Package + "BluetoothDeviceConnector";
            JNIEnv.RegisterMethod(connector, "<init>", "(Landroid/bluetooth/BluetoothDevice;Ljava/lang/String;)V", (self, a) =>
            {
                var device = Java.Lang.Object.GetObject<BluetoothDevice>(a[0].Handle, JniHandleOwnership.DoNotTransfer)
                    ?? throw new Java.Lang.IllegalArgumentException("device is null");
                var info = JNIEnv.AllocObject(Package + "BluetoothDeviceInfo");
                lock (Gate)
                {
                    Infos[info] = device;
                    Connectors[self] = new Connector(device, info, JNIEnv.GetString(a[1].Handle, JniHandleOwnership.DoNotTransfer) ?? "\n");
                }

                return default;
            });
            Listener(connector, "setOnConnectedListener", "OnConnectedListener", (c, l) => Swap(ref c.OnConnected, l));
            Listener(connector, "setOnConnectFailedListener", "OnConnectFailedListener", (c, l) => Swap(ref c.OnConnectFailed, l));
            Listener(connector, "setOnDisconnectListener", "OnDisconnectListener", (c, l) => Swap(ref c.OnDisconnect, l));
            Listener(connector, "setOnLineReceivedListener", "OnLineReceivedListener", (c, l) => Swap(ref c.OnLineReceived, l));
            JNIEnv.RegisterMethod(connector, "connect", "()V", (self, a) => { Of(self)?.Connect(); return default; });
            JNIEnv.RegisterMethod(connector, "stop", "()V", (self, a) => { Of(self)?.Stop(); return default; });
            JNIEnv.RegisterMethod(connector, "getState", "()I", (self, a) => new JValue(Of(self)?.State ?? NotConnected));
            JNIEnv.RegisterMethod(connector, "getConnectedDevice", "()Landroid/bluetooth/BluetoothDevice;", (self, a) => Of(self)?.State == Connected ? new JValue(Of(self).Device) : default);
            JNIEnv.RegisterMethod(connector, "getConnectingDevice", "()Landroid/bluetooth/BluetoothDevice;", (self, a) => Of(self)?.State == Connecting ? new JValue(Of(self).Device) : default);

            var info = Package + "BluetoothDeviceInfo";
            JNIEnv.RegisterMethod(info, "getName", "()Ljava/lang/String;", (self, a) => new JValue(JNIEnv.NewString(DeviceOf(self)?.Name)));
            JNIEnv.RegisterMethod(info, "getMacAddress", "()Ljava/lang/String;", (self, a) => new JValue(JNIEnv.NewString(DeviceOf(self)?.Address)));
            JNIEnv.RegisterMethod(info, "getBondState", "()I", (self, a) => new JValue((int)(DeviceOf(self)?.BondState ?? Bond.None)));
        }

        /// <summary>Pairs a stand-in scanner with the phone and switches it on (in range).</summary>
        public static BluetoothDevice AddDevice(string name, string address)
        {
            var device = BluetoothAdapter.AddStandInBondedDevice(name, address);
            lock (Gate)
            {
                InRange.Add(device.Address);
            }

            return device;
        }

        /// <summary>The connected scanner (the one with the address, if given) sends the line and its end-of-line
        /// text; returns once the connection thread has read it. False when no scanner is connected.</summary>
        public static bool SendLine(string line, string address = null)
        {
            Connector[] connected;
            lock (Gate)
            {
                connected = Connectors.Values.Where(c => c.State == Connected && (address == null || c.Device.Address == address)).ToArray();
            }

            var sent = false;
            foreach (var connector in connected)
            {
                sent |= connector.Receive(line + connector.EndOfLine);
            }

            return sent;
        }

        /// <summary>The scanner goes out of range: its connections are lost, new ones fail.</summary>
        public static void SwitchOff(string address)
        {
            Connector[] lost;
            lock (Gate)
            {
                InRange.Remove(address);
                lost = Connectors.Values.Where(c => c.Device.Address == address).ToArray();
            }

            foreach (var connector in lost)
            {
                connector.Lose();
            }
        }

        /// <summary>The app's process ends: its connections close without callbacks.</summary>
        public static void CloseAll()
        {
            Connector[] all;
            lock (Gate)
            {
                all = Connectors.Values.ToArray();
                Connectors.Clear();
                Infos.Clear();
            }

            foreach (var connector in all)
            {
                connector.Stop();
            }
        }

        private static Connector Of(IntPtr self)
        {
            lock (Gate)
            {
                return Connectors.TryGetValue(self, out var connector) ? connector : null;
            }
        }

        private static BluetoothDevice DeviceOf(IntPtr info)
        {
            lock (Gate)
            {
                return Infos.TryGetValue(info, out var device) ? device : null;
            }
        }

        private static void Listener(string connector, string method, string listener, Action<Connector, IntPtr> set)
        {
            JNIEnv.RegisterMethod(connector, method, "(L" + Package + listener + ";)V", (self, a) =>
            {
                var c = Of(self);
                if (c != null)
                {
                    set(c, a[0].Handle);
                }

                return default;
            });
        }

        /// <summary>Keeps the new listener (a global reference, as Java holds it) and drops the old one.</summary>
        private static void Swap(ref IntPtr field, IntPtr listener)
        {
            var old = Interlocked.Exchange(ref field, listener == IntPtr.Zero ? IntPtr.Zero : JNIEnv.NewGlobalRef(listener));
            if (old != IntPtr.Zero)
            {
                JNIEnv.DeleteGlobalRef(old);
            }
        }

        /// <summary>Java calls listener.name(args); an exception escaping it ends the app, as an uncaught one on a
        /// Java thread does (it is rethrown on the main thread).</summary>
        private static void Call(IntPtr listener, string name, string signature, params JValue[] args)
        {
            if (listener == IntPtr.Zero)
            {
                return;
            }

            try
            {
                JNIEnv.CallVoidMethod(listener, JNIEnv.GetMethodID(JNIEnv.GetObjectClass(listener), name, signature), args);
            }
            catch (Exception e)
            {
                Application.RunOnMainThread(() => System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw());
            }
        }

        private sealed class Connector
        {
            private readonly object _lock = new object();
            private readonly IntPtr _info;
            private BlockingCollection<Chunk> _socket;
            private Thread _reader;

            public IntPtr OnConnected;
            public IntPtr OnConnectFailed;
            public IntPtr OnDisconnect;
            public IntPtr OnLineReceived;

            public Connector(BluetoothDevice device, IntPtr info, string endOfLine)
            {
                Device = device;
                _info = info;
                EndOfLine = endOfLine;
            }

            public BluetoothDevice Device { get; }

            public string EndOfLine { get; }

            public int State { get; private set; }

            public void Connect()
            {
                lock (_lock)
                {
                    if (State != NotConnected)
                    {
                        return;
                    }

                    State = Connecting;
                }

                Task.Run(() =>
                {
                    bool reachable;
                    lock (Gate)
                    {
                        reachable = InRange.Contains(Device.Address) && Device.BondState == Bond.Bonded;
                    }

                    var socket = new BlockingCollection<Chunk>();
                    lock (_lock)
                    {
                        if (State != Connecting)
                        {
                            return;
                        }

                        State = reachable ? Connected : NotConnected;
                        _socket = reachable ? socket : null;
                    }

                    if (!reachable)
                    {
                        var error = new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1");
                        Call(OnConnectFailed, "onConnectFailed", "(" + Info + "Ljava/lang/Exception;)V", new JValue(_info), new JValue(error));
                        GC.KeepAlive(error);
                        return;
                    }

                    var reader = new Thread(() => Read(socket)) { IsBackground = true, Name = "BluetoothConnectionThread" };
                    lock (_lock)
                    {
                        _reader = reader;
                    }

                    reader.Start();
                    Call(OnConnected, "onConnected", "(" + Info + ")V", new JValue(_info));
                });
            }

            public void Stop()
            {
                lock (_lock)
                {
                    State = NotConnected;
                    _socket?.CompleteAdding();
                    _socket = null;
                }
            }

            /// <summary>The connection breaks from the scanner's side: returns once the reading thread has reported it
            /// lost (to the main looper).</summary>
            public void Lose()
            {
                Thread reader;
                lock (_lock)
                {
                    _socket?.CompleteAdding();
                    reader = _reader;
                }

                if (reader != null && reader != Thread.CurrentThread)
                {
                    reader.Join(5000);
                }
            }

            public bool Receive(string text)
            {
                var chunk = new Chunk { Text = text };
                lock (_lock)
                {
                    if (_socket == null || _socket.IsAddingCompleted)
                    {
                        return false;
                    }

                    _socket.Add(chunk);
                }

                return chunk.Read.Wait(5000);
            }

            /// <summary>BluetoothConnectionThread: reads until the socket closes.</summary>
            private void Read(BlockingCollection<Chunk> socket)
            {
                var buffer = new StringBuilder();
                foreach (var chunk in socket.GetConsumingEnumerable())
                {
                    buffer.Append(chunk.Text);
                    int end;
                    while (EndOfLine.Length > 0 && (end = buffer.ToString().IndexOf(EndOfLine, StringComparison.Ordinal)) >= 0)
                    {
                        var line = buffer.ToString(0, end + EndOfLine.Length);
                        buffer.Remove(0, line.Length);
                        ToHandler(() =>
                        {
                            var text = JNIEnv.NewString(line);
                            Call(OnLineReceived, "onLineReceived", "(" + Info + "Ljava/lang/String;)V", new JValue(_info), new JValue(text));
                            JNIEnv.DeleteLocalRef(text);
                        });
                    }

                    chunk.Read.Set();
                }

                lock (_lock)
                {
                    if (_socket != socket)
                    {
                        return;
                    }

                    State = NotConnected;
                    _socket = null;
                }

                var error = new Java.IO.IOException("bt socket closed, read return: -1");
                ToHandler(() =>
                {
                    var reason = JNIEnv.NewString("Connection lost");
                    Call(OnDisconnect, "onDisconnected", "(" + Info + "Ljava/lang/String;Ljava/lang/Exception;)V", new JValue(_info), new JValue(reason), new JValue(error));
                    JNIEnv.DeleteLocalRef(reason);
                    GC.KeepAlive(error);
                });
            }

            /// <summary>The connector's BluetoothConnectionHandler, made on the main looper.</summary>
            private static void ToHandler(Action message)
            {
                Application.PostToMainThread(message, 0);
            }
        }

        private sealed class Chunk
        {
            public string Text;
            public readonly ManualResetEventSlim Read = new ManualResetEventSlim();
        }
    }
}
