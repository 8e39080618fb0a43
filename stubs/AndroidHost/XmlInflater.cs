// Stand-in for the Android device (not an Android type): the layout, menu and preference inflaters of the platform.
// They read the app's own layout, menu and xml/ preference XML (AppResources) and build the views, items and
// preferences as Android's LayoutInflater, MenuInflater and AndroidX's PreferenceInflater do: element names map to
// view classes (plain names to Android.Widget/Android.Views, dotted names such as
// androidx.recyclerview.widget.RecyclerView or the app's own custom views to the type whose full name matches
// case-insensitively), made through their (Context, IAttributeSet) constructor; <include> and <merge> work.
// Preference element names are the AndroidX.Preference classes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidHost
{
    public static class XmlInflater
    {
        public const string AndroidNs = "http://schemas.android.com/apk/res/android";
        public const string AppNs = "http://schemas.android.com/apk/res-auto";

        private static readonly object Gate = new object();
        private static Dictionary<string, Type> viewTypes;

        /// <summary>Plugs the inflaters and resource lookups into the framework stand-in.</summary>
        public static void Install()
        {
            LayoutInflater.InflateHandler = Inflate;
            MenuInflater.InflateHandler = InflateMenu;
            AndroidX.Preference.PreferenceManager.InflateHandler = InflatePreferences;
            // A string id that AppResources cannot resolve becomes the id's decimal digits as the
            // menu title here, whereas Android's Resources throws a NotFoundException.
            Menu.ResourceStringResolver = (context, id) => AppResources.StringOf(id) ?? id.ToString(CultureInfo.InvariantCulture);
            MenuItem.ActionViewFactory = CreateActionView;
            Android.Content.Res.Resources.StringResolver = AppResources.StringOf;
            Android.Content.Res.Resources.ColorResolver = AppResources.ColorOf;
        }

        /// <summary>LayoutInflater.Inflate: the root when attached to it, else the layout's top view.</summary>
        public static View Inflate(Context context, int layout, ViewGroup root, bool attachToRoot)
        {
            context = context ?? root?.Context;
            var document = AppResources.Load(layout);
            if (document == null)
            {
                if (layout == AppResources.IdOf("Layout", "simple_list_item_1"))
                {
                    // simple_list_item_1 becomes a bare TextView that has only its text1 id,
                    // whereas Android's layout also gives that TextView a list-item text
                    // appearance, padding and a minimum height.
                    return Attach(new TextView(context) { Id = AppResources.IdOf("Id", "text1") }, null, root, attachToRoot);
                }

                throw new InvalidOperationException("Resources$NotFoundException: layout resource ID #0x" + layout.ToString("x", CultureInfo.InvariantCulture) + " (" + AppResources.NameOf(layout).Value + ")");
            }

            var top = document.DocumentElement;
            if (top.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                {
                    throw new InvalidOperationException("InflateException: <merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                }

                InflateChildren(context, top, root);
                return root;
            }

            var view = CreateView(context, top);
            InflateChildren(context, top, view as ViewGroup);
            FinishInflate(view);
            return Attach(view, top, root, attachToRoot);
        }

        private static View Attach(View view, XmlElement element, ViewGroup root, bool attachToRoot)
        {
            if (root == null)
            {
                return view;
            }

            var parameters = LayoutParams(root, element);
            if (attachToRoot)
            {
                root.AddView(view, parameters);
                return root;
            }

            view.LayoutParameters = parameters;
            return view;
        }

        private static void InflateChildren(Context context, XmlElement parent, ViewGroup into)
        {
            foreach (var element in parent.ChildNodes.OfType<XmlElement>())
            {
                if (into == null)
                {
                    throw new InvalidOperationException("InflateException: <" + parent.Name + "> is no ViewGroup and cannot hold <" + element.Name + ">");
                }

                if (element.LocalName == "include")
                {
                    var layout = AppResources.IdOfReference(element.GetAttribute("layout"));
                    var before = into.ChildCount;
                    Inflate(context, layout, into, true);
                    // Only the include's id is carried over to the included view, whereas Android
                    // also lets layout_width, layout_height, the other layout_ attributes and
                    // visibility on an include override those of the included root.
                    var id = Attribute(element, "id");
                    if (id != null && into.ChildCount == before + 1)
                    {
                        into.GetChildAt(before).Id = AppResources.IdOfReference(id);
                    }

                    continue;
                }

                // A requestFocus element is dropped here, whereas Android has the enclosing view
                // take focus once its children are inflated.
                if (element.LocalName == "requestFocus")
                {
                    continue;
                }

                var view = CreateView(context, element);
                var parameters = LayoutParams(into, element);
                InflateChildren(context, element, view as ViewGroup);
                FinishInflate(view);
                into.AddView(view, parameters);
            }
        }

        private static ViewGroup.LayoutParams LayoutParams(ViewGroup parent, XmlElement element)
        {
            var attributes = element == null ? null : new XmlAttributeSet(element);
            var parameters = attributes == null ? null : parent.GenerateLayoutParams(attributes);
            parameters = parameters ?? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            if (element != null)
            {
                parameters.Width = Dimension(Attribute(element, "layout_width"), parameters.Width);
                parameters.Height = Dimension(Attribute(element, "layout_height"), parameters.Height);
            }

            return parameters;
        }

        private static int Dimension(string value, int fallback)
        {
            if (value == "match_parent" || value == "fill_parent")
            {
                return ViewGroup.LayoutParams.MatchParent;
            }

            if (value == "wrap_content")
            {
                return ViewGroup.LayoutParams.WrapContent;
            }

            // Units are ignored here. "16dp" keeps only its leading 16, so it gives 16 pixels at
            // any density, and "1.5px" truncates to 1, whereas Android scales dp and sp by the
            // display metrics. A reference such as @dimen/x has no leading digits, so it keeps the
            // fallback instead of being resolved.
            var digits = value == null ? string.Empty : new string(value.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            return float.TryParse(digits, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? (int)number : fallback;
        }

        /// <summary>Creates the view an element names, with its attributes applied.</summary>
        public static View CreateView(Context context, XmlElement element)
        {
            var name = element.LocalName == "view" ? element.GetAttribute("class") : element.Name;
            var type = ViewType(name) ?? throw new InvalidOperationException("InflateException: Error inflating class " + name);
            var attributes = new XmlAttributeSet(element);
            var view = Construct(type, context, attributes);
            Apply(view, element);
            return view;
        }

        private static View Construct(Type type, Context context, IAttributeSet attributes)
        {
            try
            {
                var withAttributes = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
                if (withAttributes != null)
                {
                    return (View)withAttributes.Invoke(new object[] { context, attributes });
                }

                // A view that lacks the two-argument constructor is still made through its
                // (Context) constructor here, whereas Android's LayoutInflater requires (Context,
                // AttributeSet) and fails without it.
                var plain = type.GetConstructor(new[] { typeof(Context) }) ?? throw new InvalidOperationException("InflateException: " + type.FullName + " has no (Context, IAttributeSet) constructor");
                return (View)plain.Invoke(new object[] { context });
            }
            catch (TargetInvocationException e)
            {
                // The constructor's own exception is rethrown unwrapped here, whereas Android
                // wraps such failures in an InflateException.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private static void Apply(View view, XmlElement element)
        {
            foreach (XmlAttribute attribute in element.Attributes)
            {
                if (attribute.LocalName == "layoutManager" && view is AndroidX.RecyclerView.Widget.RecyclerView recyclerView)
                {
                    // app:layoutManager: RecyclerView creates the named manager with the view's context.
                    var managerType = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(attribute.Value, false, true)).FirstOrDefault(t => t != null);
                    recyclerView.SetLayoutManager((AndroidX.RecyclerView.Widget.RecyclerView.LayoutManager)Activator.CreateInstance(managerType, view.Context));
                    continue;
                }

                // Apart from app:layoutManager, only the android: attributes in the switch below
                // are set here. Any other attribute reaches the view only through the attribute
                // set passed to its constructor.
                if (attribute.NamespaceURI != AndroidNs)
                {
                    continue;
                }

                var value = attribute.Value;
                switch (attribute.LocalName)
                {
                    case "id":
                        var id = AppResources.IdOfReference(value);
                        view.Id = id == 0 ? View.NoId : id;
                        break;
                    case "text":
                        if (view is TextView textView)
                        {
                            textView.Text = AppResources.Text(value);
                        }

                        break;
                    case "hint":
                        SetProperty(view, "Hint", AppResources.Text(value));
                        break;
                    case "visibility":
                        view.Visibility = value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
                        break;
                    case "enabled":
                        view.Enabled = value == "true";
                        break;
                    case "checked":
                        SetProperty(view, "Checked", value == "true");
                        break;
                    case "focusable":
                        view.Focusable = value == "true";
                        break;
                    case "tag":
                        view.Tag = new Java.Lang.String(AppResources.Text(value));
                        break;
                    case "orientation":
                        if (view is LinearLayout linearLayout)
                        {
                            linearLayout.Orientation = value == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
                        }

                        break;
                }
            }
        }

        private static void SetProperty(object target, string name, object value)
        {
            var property = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property != null && property.CanWrite && property.PropertyType.IsInstanceOfType(value))
            {
                property.SetValue(target, value);
            }
        }

        /// <summary>View.OnFinishInflate, which views override to find their children, once they are all there.</summary>
        private static void FinishInflate(View view)
        {
            var method = view.GetType().GetMethod("OnFinishInflate", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method != null)
            {
                method.Invoke(view, null);
            }
        }

        /// <summary>The view class an element name stands for, or null.</summary>
        public static Type ViewType(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            // Names are matched case-insensitively here, unlike Android, whose class lookup is
            // case-sensitive.
            var key = name.ToLowerInvariant();
            var candidates = key.Contains('.')
                ? new[] { key, key.StartsWith("com.", StringComparison.Ordinal) ? key.Substring(4) : key, key.StartsWith("android.view.", StringComparison.Ordinal) ? "android.views." + key.Substring(13) : key }
                : new[] { "android.widget." + key, "android.views." + key, "android.webkit." + key };
            for (var pass = 0; pass < 2; pass++)
            {
                lock (Gate)
                {
                    if (viewTypes == null || pass == 1)
                    {
                        viewTypes = IndexViewTypes();
                    }

                    foreach (var candidate in candidates)
                    {
                        if (viewTypes.TryGetValue(candidate, out var type))
                        {
                            return type;
                        }
                    }
                }
            }

            return null;
        }

        private static Dictionary<string, Type> IndexViewTypes()
        {
            var index = new Dictionary<string, Type>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }

                foreach (var type in types.Where(t => t.IsClass && !t.IsAbstract && typeof(View).IsAssignableFrom(t) && t.FullName != null))
                {
                    index[type.FullName.Replace('+', '.').ToLowerInvariant()] = type;
                }
            }

            return index;
        }

        /// <summary>MenuInflater.Inflate: the items of a menu XML, added to the menu.</summary>
        public static void InflateMenu(Context context, int menuRes, IMenu menu)
        {
            var document = AppResources.Load(menuRes) ?? throw new InvalidOperationException("Resources$NotFoundException: menu resource " + menuRes);
            AddItems(document.DocumentElement, menu, 0);
        }

        private static void AddItems(XmlElement parent, IMenu menu, int groupId)
        {
            foreach (var element in parent.ChildNodes.OfType<XmlElement>())
            {
                // A group's checkableBehavior is not read here, unlike Android's MenuInflater,
                // which makes the group's items checkable, either singly or all at once.
                if (element.LocalName == "group")
                {
                    var group = AppResources.IdOfReference(Attribute(element, "id"));
                    AddItems(element, menu, group);
                    if (Attribute(element, "visible") == "false")
                    {
                        menu.SetGroupVisible(group, false);
                    }

                    if (Attribute(element, "enabled") == "false")
                    {
                        menu.SetGroupEnabled(group, false);
                    }

                    continue;
                }

                if (element.LocalName != "item")
                {
                    continue;
                }

                var id = AppResources.IdOfReference(Attribute(element, "id"));
                var order = int.TryParse(Attribute(element, "orderInCategory"), out var o) ? o : 0;
                var title = AppResources.Text(Attribute(element, "title"));
                var subMenu = element.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "menu");
                IMenuItem item;
                if (subMenu != null)
                {
                    var sub = menu.AddSubMenu(groupId, id, order, title);
                    AddItems(subMenu, sub, 0);
                    item = sub.Item;
                }
                else
                {
                    item = menu.Add(groupId, id, order, title);
                }

                var icon = AppResources.IdOfReference(Attribute(element, "icon"));
                if (icon != 0)
                {
                    item.SetIcon(icon);
                }

                item.SetVisible(Attribute(element, "visible") != "false");
                item.SetEnabled(Attribute(element, "enabled") != "false");
                if (Attribute(element, "checkable") == "true")
                {
                    item.SetCheckable(true);
                }

                if (Attribute(element, "checked") == "true")
                {
                    item.SetChecked(true);
                }

                var show = Attribute(element, "showAsAction");
                if (show != null)
                {
                    item.SetShowAsActionFlags(show.Split('|').Select(s => (ShowAsAction)Enum.Parse(typeof(ShowAsAction), s.Trim(), true)).Aggregate((a, b) => a | b));
                }

                var actionViewClass = Attribute(element, "actionViewClass");
                var actionLayout = AppResources.IdOfReference(Attribute(element, "actionLayout"));
                if (item is MenuItem menuItem)
                {
                    menuItem.ActionViewClass = actionViewClass;
                    menuItem.ActionLayout = actionLayout;
                }
            }
        }

        /// <summary>PreferenceManager's inflation of a preferences XML (Resources/xml): its PreferenceScreen.</summary>
        public static AndroidX.Preference.PreferenceScreen InflatePreferences(Context context, int xmlRes)
        {
            var document = AppResources.Load(xmlRes) ?? throw new InvalidOperationException("Resources$NotFoundException: xml resource " + xmlRes);
            return (AndroidX.Preference.PreferenceScreen)CreatePreference(context, document.DocumentElement);
        }

        private static AndroidX.Preference.Preference CreatePreference(Context context, XmlElement element)
        {
            // Only class names in the AndroidX.Preference namespace resolve here, whereas
            // AndroidX's PreferenceInflater also accepts a fully qualified name for a custom
            // preference class.
            var type = typeof(AndroidX.Preference.Preference).Assembly.GetType("AndroidX.Preference." + element.LocalName)
                ?? throw new InvalidOperationException("InflateException: Error inflating class " + element.Name);
            var preference = (AndroidX.Preference.Preference)Activator.CreateInstance(type, context, new XmlAttributeSet(element));
            preference.Key = Attribute(element, "key");
            preference.Title = AppResources.Text(Attribute(element, "title"));
            preference.Summary = AppResources.Text(Attribute(element, "summary"));
            preference.Selectable &= Attribute(element, "selectable") != "false";
            preference.Persistent = Attribute(element, "persistent") != "false";
            var defaultValue = Attribute(element, "defaultValue");
            if (defaultValue != null)
            {
                // The default value is a boolean for two-state preferences and the raw string for
                // all others here, whereas AndroidX has each preference class parse its own, such
                // as an integer for SeekBarPreference.
                preference.SetDefaultValue(preference is AndroidX.Preference.TwoStatePreference ? (Java.Lang.Object)(defaultValue == "true") : defaultValue);
            }

            if (Attribute(element, "useSimpleSummaryProvider") == "true")
            {
                preference.SummaryProvider = preference is AndroidX.Preference.ListPreference
                    ? AndroidX.Preference.ListPreference.SimpleSummaryProvider.Instance
                    : (AndroidX.Preference.Preference.ISummaryProvider)AndroidX.Preference.EditTextPreference.SimpleSummaryProvider.Instance;
            }

            foreach (var child in element.ChildNodes.OfType<XmlElement>())
            {
                ((AndroidX.Preference.PreferenceGroup)preference).AddPreference(CreatePreference(context, child));
            }

            return preference;
        }

        private static View CreateActionView(Context context, string className, int layout)
        {
            if (className != null)
            {
                var type = ViewType(className) ?? throw new InvalidOperationException("InflateException: Error inflating class " + className);
                // An actionViewClass view goes through Construct with a null attribute set, so its
                // (Context, IAttributeSet) constructor is tried first, whereas Android's
                // MenuInflater builds it through the (Context) constructor.
                return Construct(type, context, null);
            }

            return layout == 0 ? null : Inflate(context, layout, null, false);
        }

        /// <summary>An attribute by its local name, from the android: or the app: namespace; null when absent.</summary>
        public static string Attribute(XmlElement element, string name)
        {
            // Either namespace is accepted for any attribute here, whereas Android reads each
            // attribute from its own namespace, such as showAsAction from app: with AppCompat
            // menus and from android: otherwise.
            var value = element.GetAttributeNode(name, AndroidNs) ?? element.GetAttributeNode(name, AppNs);
            return value?.Value;
        }

        /// <summary>IAttributeSet over the attributes of a layout element (names with their prefix).</summary>
        private sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
        {
            private readonly XmlAttribute[] _attributes;

            public XmlAttributeSet(XmlElement element)
            {
                _attributes = element.Attributes.OfType<XmlAttribute>().Where(a => a.Prefix != "xmlns" && a.Name != "xmlns").ToArray();
            }

            public int AttributeCount => _attributes.Length;

            public string GetAttributeName(int index)
            {
                return _attributes[index].Name;
            }

            public string GetAttributeValue(int index)
            {
                return _attributes[index].Value;
            }

            public string GetAttributeValue(string namespaceUri, string name)
            {
                return _attributes.FirstOrDefault(a => a.LocalName == name && (namespaceUri == null || a.NamespaceURI == namespaceUri))?.Value;
            }
        }
    }
}
