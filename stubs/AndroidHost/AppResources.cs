// Stand-in for the Android device (not an Android type): the app's compiled resources. On a device aapt packs the
// res/ folders; here each assembly that owns a `Resource` class embeds its Resources/**/*.xml under the logical
// name "Resources/<folder>/<file>.xml". Ids map to names by reflecting over the nested classes of every Resource
// class (Layout, Id, String, Menu, Color...), plus Android's own (android.R.id.home).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace AndroidHost
{
    public static class AppResources
    {
        private static readonly object Gate = new object();
        private static readonly HashSet<Assembly> Scanned = new HashSet<Assembly>();
        private static readonly List<Assembly> Owners = new List<Assembly>();
        private static readonly Dictionary<int, KeyValuePair<string, string>> Names = new Dictionary<int, KeyValuePair<string, string>>();
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>(StringComparer.Ordinal);
        private static readonly Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.Ordinal);

        static AppResources()
        {
            Add("Id", "home", 16908332);
            Add("Id", "content", 16908290);
            Add("Id", "list", 16908298);
            Add("Id", "text1", 16908308);
            Add("Id", "text2", 16908309);
            Add("Layout", "simple_list_item_1", 17367043);
            AppDomain.CurrentDomain.AssemblyLoad += (s, e) => Register(e.LoadedAssembly);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Register(assembly);
            }
        }

        /// <summary>The assemblies that own a Resource class, in the order found.</summary>
        public static IReadOnlyList<Assembly> Assemblies
        {
            get { lock (Gate) { return Owners.ToArray(); } }
        }

        /// <summary>Registers the Resource classes of the assembly and of the assemblies it references.</summary>
        public static void Register(Assembly assembly)
        {
            var name = assembly.GetName().Name ?? string.Empty;
            if (assembly.IsDynamic || name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft", StringComparison.Ordinal) || name == "mscorlib" || name == "netstandard")
            {
                return;
            }

            lock (Gate)
            {
                if (!Scanned.Add(assembly))
                {
                    return;
                }
            }

            foreach (var reference in assembly.GetReferencedAssemblies())
            {
                try
                {
                    Register(Assembly.Load(reference));
                }
                catch (Exception)
                {
                    // A reference the program never loads (not deployed) holds no resources of the app.
                }
            }

            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }

            var resourceClasses = types.Where(t => t.Name == "Resource" && t.DeclaringType == null && t.IsClass && t.Namespace != "Android").ToArray();
            if (resourceClasses.Length == 0)
            {
                return;
            }

            lock (Gate)
            {
                Owners.Add(assembly);
                foreach (var kind in resourceClasses.SelectMany(c => c.GetNestedTypes()))
                {
                    foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int) && (f.IsLiteral || f.IsInitOnly || f.IsStatic)))
                    {
                        Add(kind.Name, field.Name, (int)field.GetValue(null));
                    }
                }
            }

            LoadValues(assembly);
        }

        private static void Add(string kind, string name, int id)
        {
            Names[id] = new KeyValuePair<string, string>(kind, name);
            Ids[kind + "/" + name] = id;
        }

        /// <summary>The (kind, name) of a resource id, e.g. ("Layout", "ObservationView"); null kind when unknown.</summary>
        public static KeyValuePair<string, string> NameOf(int id)
        {
            lock (Gate)
            {
                return Names.TryGetValue(id, out var name) ? name : default(KeyValuePair<string, string>);
            }
        }

        /// <summary>The id name of a view id ("etxtUser"), or null.</summary>
        public static string IdName(int id)
        {
            var name = NameOf(id);
            return name.Key == "Id" ? name.Value : null;
        }

        /// <summary>The id of a resource by kind ("Id", "Layout", "String"...) and name; 0 when unknown.</summary>
        public static int IdOf(string kind, string name)
        {
            lock (Gate)
            {
                return Ids.TryGetValue(kind + "/" + name, out var id) ? id : 0;
            }
        }

        /// <summary>The id of a reference written in XML: "@+id/x", "@id/x", "@android:id/home", "@layout/x".</summary>
        public static int IdOfReference(string reference)
        {
            if (string.IsNullOrEmpty(reference) || reference[0] != '@')
            {
                return 0;
            }

            var slash = reference.IndexOf('/');
            var kind = reference.Substring(1, slash - 1).TrimStart('+').Replace("android:", string.Empty);
            return IdOf(char.ToUpperInvariant(kind[0]) + kind.Substring(1), reference.Substring(slash + 1));
        }

        /// <summary>A text as written in XML: "@string/x" is looked up, anything else is the text itself.</summary>
        public static string Text(string value)
        {
            if (value != null && value.StartsWith("@string/", StringComparison.Ordinal))
            {
                return Value("String", value.Substring(8)) ?? value;
            }

            return value;
        }

        /// <summary>A value of values/*.xml by kind and name ("String", "find"), or null.</summary>
        public static string Value(string kind, string name)
        {
            lock (Gate)
            {
                return Values.TryGetValue(kind + "/" + name, out var value) ? value : null;
            }
        }

        public static string StringOf(int id)
        {
            var name = NameOf(id);
            return name.Key == "String" ? Value("String", name.Value) : null;
        }

        public static int? ColorOf(int id)
        {
            var name = NameOf(id);
            var value = name.Key == "Color" ? Value("Color", name.Value) : null;
            for (var i = 0; i < 8 && value != null && value.StartsWith("@color/", StringComparison.Ordinal); i++)
            {
                value = Value("Color", value.Substring(7));
            }

            if (value == null || !value.StartsWith("#", StringComparison.Ordinal))
            {
                return null;
            }

            var hex = value.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            }

            var argb = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return (int)(hex.Length == 6 ? 0xFF000000u | argb : argb);
        }

        /// <summary>The XML of a resource file by kind and name (("Layout", "ObservationView") reads
        /// Resources/layout/ObservationView.xml), from the assembly that owns it; null when no assembly has it.</summary>
        public static XmlDocument Load(int id)
        {
            var name = NameOf(id);
            return name.Key == null ? null : Load(name.Key.ToLowerInvariant(), name.Value);
        }

        public static XmlDocument Load(string folder, string name)
        {
            foreach (var assembly in Assemblies.Reverse())
            {
                using (var stream = assembly.GetManifestResourceStream("Resources/" + folder + "/" + name + ".xml"))
                {
                    if (stream != null)
                    {
                        var document = new XmlDocument();
                        document.Load(stream);
                        return document;
                    }
                }
            }

            return null;
        }

        private static void LoadValues(Assembly assembly)
        {
            foreach (var resource in assembly.GetManifestResourceNames().Where(n => n.StartsWith("Resources/values/", StringComparison.Ordinal) && n.EndsWith(".xml", StringComparison.Ordinal)))
            {
                var document = new XmlDocument();
                using (var stream = assembly.GetManifestResourceStream(resource))
                {
                    document.Load(stream);
                }

                lock (Gate)
                {
                    foreach (XmlElement element in document.DocumentElement.ChildNodes.OfType<XmlElement>())
                    {
                        var kind = element.LocalName == "item" ? element.GetAttribute("type") : element.LocalName;
                        if (kind.Length > 0 && element.HasAttribute("name"))
                        {
                            Values[char.ToUpperInvariant(kind[0]) + kind.Substring(1) + "/" + element.GetAttribute("name")] = Unescape(element.InnerText);
                        }
                    }
                }
            }
        }

        /// <summary>Android's string escapes: surrounding quotes keep spaces, \n \t \' \" \\ \@ and \uXXXX.</summary>
        private static string Unescape(string text)
        {
            var s = text.Trim();
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
            {
                s = s.Substring(1, s.Length - 2);
            }

            var b = new System.Text.StringBuilder();
            for (var i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length)
                {
                    b.Append(s[i]);
                    continue;
                }

                var c = s[++i];
                if (c == 'u' && i + 4 < s.Length)
                {
                    b.Append((char)int.Parse(s.Substring(i + 1, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                    i += 4;
                }
                else
                {
                    b.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c);
                }
            }

            return b.ToString();
        }
    }
}
