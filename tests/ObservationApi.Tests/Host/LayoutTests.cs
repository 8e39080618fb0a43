/*
 * Checks that every FindViewById lookup in the Android UI project's source finds a view of the
 * cast type in a layout that the same class uses. The test climbs from the test output folder to
 * the solution and reads the UI project's csproj to learn which classes are compiled out. It then
 * inflates each layout in Resource.Layout into its own FrameLayout and scans each source file with
 * regular expressions, once for the layouts it inflates and once for the ids it looks up. Classes
 * that inflate nothing themselves take their layouts from LookupsElsewhere. Every mismatch is
 * collected and asserted empty at the end, so one run reports them all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Views;
using Android.Widget;
using AndroidHost;
using Xunit;
using Resource = NORVEVIA.ObservationApi.Client.UI.Droid.Resource;

namespace ObservationApi.Tests.Host
{
    public class LayoutTests
    {
        /// <summary>Classes that look views up in layouts their own file does not inflate: the view holders of
        /// adapters, and the activities whose base class (BaseGridActivity) sets the content.</summary>
        private static readonly Dictionary<string, string[]> LookupsElsewhere = new Dictionary<string, string[]>
        {
            ["ContextInformationActivity"] = new[] { "BaseGridActivityView" },
            ["ObservationOverviewActivity"] = new[] { "BaseGridActivityView" },
            ["BluetoothDeviceViewHolder"] = new[] { "BluetoothDeviceListItemView" },
            ["ItemExtraInfoValueViewHolder"] = new[] { "ItemInfoListItemView" },
            ["ListViewSheetItemViewHolder"] = new[] { "ContextItemView", "ObservationOverviewItemView" },
            ["ObservationOverviewRecylcerAdapter"] = new[] { "ContextInformationItemValueView", "ObservationOverviewItemsValueView" },
            ["PhotoTitleViewHolder"] = new[] { "PhotoThumbnailTitleView" },
            ["PhotoViewHolder"] = new[] { "PropertyListItemView" },
            ["SelectablePropertyViewHolder"] = new[] { "RefineSelectablePropertyListItemView" },
            ["GroupedSheetsCardViewHolder"] = new[] { "GroupedSheetsCardView" },
            ["ThumbnailViewHolder"] = new[] { "PhotoThumbnailView" },
            ["DefaultPropertyValueViewHolder"] = new[] { "DefaultPropertyValueRecyclerViewItem" },
        };

        [Fact]
        public void EveryLayoutInflatesWithTheViewsItsCodeLooksUp()
        {
            // Climbs parent folders until one holds ObservationApi.sln; if no ancestor has it, src
            // becomes null and the next FullName access throws, failing the test.
            var src = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(src.FullName, "ObservationApi.sln")))
            {
                src = src.Parent;
            }

            // Classes the UI project leaves out of its build for now (Compile Remove): their lookups wait, and so
            // do the layouts that name them.
            var ui = Path.Combine(src.FullName, "NORVEVIA.ObservationApi.Client.UI.Droid");
            // Takes the file name of each Compile Remove entry in the UI folder's csproj, so
            // Compile Remove="src\X\FooActivity.cs" yields "FooActivity"; Single throws unless the
            // folder has exactly one csproj.
            var left = Regex.Matches(File.ReadAllText(Directory.GetFiles(ui, "*.csproj").Single()), @"Compile Remove=""([^""]+)""").Select(m => Path.GetFileNameWithoutExtension(m.Groups[1].Value)).ToHashSet();
            // Both setup calls run before the first Inflate in the loop below.
            AppResources.Register(typeof(Resource).Assembly);
            XmlInflater.Install();
            var context = new Android.App.Activity();
            var layouts = new Dictionary<string, View>();
            // Each public field of Resource.Layout holds a layout id; a layout inflated with
            // attach true hangs under a fresh FrameLayout, and that root is what the lookups below
            // search.
            foreach (var field in typeof(Resource.Layout).GetFields())
            {
                // Only an InvalidOperationException whose message ends with "." plus a
                // compiled-out class name is swallowed, which leaves that layout out of layouts;
                // any other exception fails the test.
                try
                {
                    var root = new FrameLayout(context);
                    LayoutInflater.From(context).Inflate((int)field.GetValue(null), root, true);
                    layouts[field.Name] = root;
                }
                catch (InvalidOperationException e) when (left.Any(c => e.Message.EndsWith("." + c)))
                {
                }
            }

            var failures = new List<string>();
            // Files named after compiled-out classes are skipped, matching the layouts left out
            // above.
            foreach (var file in Directory.GetFiles(Path.Combine(ui, "src"), "*.cs", SearchOption.AllDirectories).Where(f => !left.Contains(Path.GetFileNameWithoutExtension(f))))
            {
                var code = File.ReadAllText(file);
                var elsewhere = LookupsElsewhere.TryGetValue(Path.GetFileNameWithoutExtension(file), out var listed);
                // Listed classes use their LookupsElsewhere layouts; others use the names in their
                // Inflate(Resource.Layout.X) and SetContentView(Resource.Layout.X) calls. Either
                // way, names missing from layouts are dropped.
                var inflated = (elsewhere ? listed : Regex.Matches(code, @"(?:Inflate|SetContentView)\(\s*Resource\.Layout\.(\w+)").Select(m => m.Groups[1].Value).Distinct()).Where(layouts.ContainsKey).ToArray();
                // Group 1 is the optional generic argument of FindViewById<T>, group 2 the id name
                // after Resource.Id.
                foreach (Match lookup in Regex.Matches(code, @"FindViewById(?:<([\w.]+)>)?\(\s*Resource\.Id\.(\w+)"))
                {
                    // An id name absent from Resource.Id makes GetField return null, and GetValue
                    // then throws.
                    var id = (int)typeof(Resource.Id).GetField(lookup.Groups[2].Value).GetValue(null);
                    // The namespace is dropped, so FindViewById<Android.Widget.TextView> gives
                    // "TextView"; a lookup without a generic argument only needs a View.
                    var cast = lookup.Groups[1].Success ? lookup.Groups[1].Value.Split('.').Last() : "View";
                    // True for a layout when it holds a view with that id whose own type or any
                    // base type has the cast's simple name.
                    var fits = inflated.Select(l => layouts[l].FindViewById(id)).Select(v => v != null && Ancestry(v.GetType()).Contains(cast)).ToArray();
                    // A class with no usable layouts is not checked. Own-file layouts need one
                    // match; listed layouts must all match, so for ListViewSheetItemViewHolder the
                    // id must fit both ContextItemView and ObservationOverviewItemView.
                    if (fits.Length > 0 && !(elsewhere ? fits.All(f => f) : fits.Any(f => f)))
                    {
                        // Reads e.g. "Foo.cs: no TextView title in LayoutA/LayoutB".
                        failures.Add(Path.GetFileName(file) + ": no " + cast + " " + lookup.Groups[2].Value + " in " + string.Join("/", inflated));
                    }
                }
            }

            Assert.Empty(failures);
        }

        /// <summary>
        /// Yields the type's name, then each base type's name up to Object; only simple names, so
        /// the cast check ignores namespaces.
        /// </summary>
        private static IEnumerable<string> Ancestry(Type type)
        {
            for (; type != null; type = type.BaseType)
            {
                yield return type.Name;
            }
        }
    }
}
