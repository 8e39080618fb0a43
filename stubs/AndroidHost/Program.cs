// Stand-in for the Android device (not an Android type): the console. `dotnet run --project stubs/AndroidHost`
// starts the app (the assembly named ObservationApp, or the assembly path given as first argument; `--data DIR`
// picks the app's data folder) and prints the top screen as text, then reads commands, one a line. It is the
// device's screen and finger: every result comes from the app's own code.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace AndroidHost
{
    public static class Program
    {
        private const string Help = "commands: click ID|KEY|TEXT | longclick ID|TEXT | type ID|KEY TEXT | done ID | row ID N | menu TITLE | button TEXT | back | open URL | scan CODE | hwscan CODE | bt LINE | gps LAT LON | screen | quit";

        public const string StandInScannerName = "Stand-in scanner";
        public const string StandInScannerAddress = "00:11:22:33:44:55";

        public static int Main(string[] args)
        {
            var data = args.SkipWhile(a => a != "--data").Skip(1).FirstOrDefault();
            var path = args.FirstOrDefault(a => a.EndsWith(".dll", StringComparison.OrdinalIgnoreCase));
            Assembly app;
            try
            {
                app = path != null ? Assembly.LoadFrom(Path.GetFullPath(path)) : FindApp();
            }
            catch (Exception e) when (e is FileNotFoundException || e is FileLoadException || e is BadImageFormatException)
            {
                Console.Error.WriteLine("The app assembly could not be loaded: " + e.Message);
                return 2;
            }

            // The phone comes with one paired Bluetooth scanner; `bt LINE` makes it send once the app has connected.
            BluetoothComponent.AddDevice(StandInScannerName, StandInScannerAddress);
            Device device;
            try
            {
                device = Device.Start(app, data);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("The app did not start: " + e);
                return 1;
            }

            device.Main.Crashed += e => Console.WriteLine("CRASH: " + e);
            Console.Write(device.Screen.Render());
            Console.WriteLine(Help);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                {
                    continue;
                }

                if (line == "quit" || line == "exit")
                {
                    break;
                }

                try
                {
                    Run(device, line);
                }
                catch (AggregateException e)
                {
                    Console.WriteLine("! the app crashed: " + string.Join("; ", e.InnerExceptions.Select(x => x.GetType().Name + ": " + x.Message)));
                }
                catch (Exception e) when (e is InvalidOperationException || e is ArgumentException || e is TimeoutException || e is FormatException || e is InvalidCastException)
                {
                    Console.WriteLine("! " + e.Message);
                }

                Console.Write(device.Screen.Render());
            }

            return 0;
        }

        /// <summary>The app: the assembly ObservationApp, else the first assembly next to the host that holds an
        /// [Application] class.</summary>
        private static Assembly FindApp()
        {
            try
            {
                return Assembly.Load("ObservationApp");
            }
            catch (FileNotFoundException)
            {
                foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll").OrderBy(f => f, StringComparer.Ordinal))
                {
                    var name = Path.GetFileNameWithoutExtension(file);
                    if (name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft", StringComparison.Ordinal) || name == "Mono.Android" || name == "AndroidHost")
                    {
                        continue;
                    }

                    try
                    {
                        var assembly = Assembly.LoadFrom(file);
                        if (assembly.GetTypes().Any(t => t.GetCustomAttribute<Android.App.ApplicationAttribute>() != null))
                        {
                            return assembly;
                        }
                    }
                    catch (Exception e) when (e is BadImageFormatException || e is ReflectionTypeLoadException || e is FileLoadException || e is FileNotFoundException)
                    {
                    }
                }

                throw;
            }
        }

        private static void Run(Device device, string line)
        {
            var parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            var command = parts[0].ToLowerInvariant();
            var rest = line.Substring(parts[0].Length).Trim();
            var screen = device.Screen;
            switch (command)
            {
                case "click":
                    screen.Click(rest);
                    break;
                case "longclick":
                    screen.LongClick(rest);
                    break;
                case "type":
                    screen.Type(parts[1], parts.Length > 2 ? parts[2] : string.Empty);
                    break;
                case "done":
                    screen.EditorAction(rest);
                    break;
                case "row":
                    screen.Row(parts[1], int.Parse(parts[2], CultureInfo.InvariantCulture));
                    break;
                case "menu":
                    screen.Menu(rest);
                    break;
                case "button":
                    screen.Button(rest);
                    break;
                case "back":
                    device.Back();
                    break;
                case "open":
                    device.Open(rest);
                    break;
                case "scan":
                    device.Scan(rest);
                    break;
                case "hwscan":
                    device.BuiltInScan(rest);
                    break;
                case "bt":
                    device.BluetoothLine(rest);
                    break;
                case "gps":
                    device.SetLocation(double.Parse(parts[1], CultureInfo.InvariantCulture), double.Parse(parts[2], CultureInfo.InvariantCulture));
                    break;
                case "screen":
                    break;
                default:
                    throw new ArgumentException(Help);
            }

            device.Main.WaitUntilIdle();
        }
    }
}
