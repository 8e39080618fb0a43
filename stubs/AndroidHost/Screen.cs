// Stand-in for the Android device (not an Android type): the screen and the finger. It reads what the app shows (the
// top activity's views, a dialog over it, toasts, snackbars, menus) and acts as a user does: click, type, pick a list
// row or a menu item, press a dialog button. Every action runs on the main thread; the device then waits until idle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Snackbar;

namespace AndroidHost
{
    public sealed class Screen
    {
        private readonly Device _device;
        private readonly List<ActionMode> _actionModes = new List<ActionMode>();
        private int _toastsSeen;

        internal Screen(Device device)
        {
            _device = device;
            ActionMode.Started += (s, e) => { lock (_actionModes) { _actionModes.Add((ActionMode)s); } };
        }

        /// <summary>The action mode (contextual bar) showing, or null.</summary>
        public ActionMode ActionMode
        {
            get { lock (_actionModes) { return _actionModes.LastOrDefault(m => !m.IsFinished); } }
        }

        /// <summary>The view trees on the screen, topmost first: the top dialog, then the top activity.</summary>
        public IEnumerable<View> Roots()
        {
            var dialog = Dialog.TopDialog;
            if (dialog != null)
            {
                var view = (dialog as AlertDialog)?.CustomView ?? dialog.ContentView ?? dialog.Window?.DecorView;
                if (view != null)
                {
                    yield return view;
                }
            }

            var top = _device.Top;
            if (top != null)
            {
                yield return top.Window.DecorView;
            }
        }

        /// <summary>The first shown view with the id name (e.g. "etxtUserName"), topmost tree first; null when none.
        /// Views built in code without an id are found by their content description, the name UI tests use for them
        /// (e.g. "etxtSearch"), and the entries of a preference screen by their preference's key. Ids repeat (one
        /// layout per property, item and subitem pagers): a view shown, on the page shown, wins.</summary>
        public View Find(string idName)
        {
            var id = AppResources.IdOf("Id", idName);
            return _device.Main.Invoke(() =>
            {
                var matches = Roots().SelectMany(r => All(r)).Where(v => (id != 0 && v.Id == id) || v.ContentDescription == idName || PreferenceOf(v)?.Key == idName).ToList();
                return matches.FirstOrDefault(v => v.IsShown && OnShownPage(v)) ?? matches.FirstOrDefault(v => v.IsShown) ?? matches.FirstOrDefault();
            });
        }

        /// <summary>False for a view on a page of a ViewPager that is not the page shown.</summary>
        private static bool OnShownPage(View view)
        {
            for (var child = view; child.Parent is View parent; child = parent)
            {
                if (parent is AndroidX.ViewPager.Widget.ViewPager pager && pager.CurrentPageView != null && pager.CurrentPageView != child)
                {
                    return false;
                }
            }

            return true;
        }

        public T Find<T>(string idName) where T : View
        {
            return (T)Find(idName);
        }

        private View Get(string idName)
        {
            return Find(idName) ?? throw new InvalidOperationException("No view " + idName + " on the screen");
        }

        /// <summary>Waits until the condition, checked on the main thread, holds.</summary>
        public void WaitFor(Func<bool> condition, int timeoutMillis = 30000)
        {
            _device.Main.WaitFor(condition, timeoutMillis);
        }

        /// <summary>The text a view shows (TextView text, or a toolbar's title).</summary>
        public string Text(string idName)
        {
            var view = Get(idName);
            return _device.Main.Invoke(() => TextOf(view));
        }

        /// <summary>Clicks a view by its id name or, when no id has that name, the view that shows that text.</summary>
        public void Click(string idName)
        {
            var view = Touched(idName, v => v.HasClickListeners);
            Act(() => view.PerformClick());
        }

        public void LongClick(string idName)
        {
            var view = Touched(idName, v => v.LongClickable);
            Act(() => view.PerformLongClick());
        }

        /// <summary>
        /// A finger lands on a view by its id name or, for views without an id of their own (the rows built in code,
        /// such as a trial's sheets), on the text shown: the touch goes to the nearest view from there up that takes it.
        /// </summary>
        private View Touched(string idNameOrText, Func<View, bool> takesTouch)
        {
            if (AppResources.IdOf("Id", idNameOrText) != 0 || _device.Main.Invoke(() => Roots().SelectMany(All).Any(v => PreferenceOf(v)?.Key == idNameOrText)))
            {
                return Get(idNameOrText);
            }

            return _device.Main.Invoke(() => Roots().SelectMany(r => AllWithRows(r))
                       .Where(v => v.Visibility == ViewStates.Visible && TextOf(v) == idNameOrText)
                       .Select(v =>
                       {
                           var p = v;
                           while (p != null && !takesTouch(p))
                           {
                               p = p.Parent as View;
                           }

                           return p;
                       })
                       .FirstOrDefault(p => p != null))
                   ?? throw new InvalidOperationException("No view " + idNameOrText + " on the screen");
        }

        /// <summary>Types into a text field: it gets the focus, and its text becomes the given one. A text preference
        /// (by its key) takes the text in its dialog, as on Android: its entry opens it, OK takes the text.</summary>
        public void Type(string idName, string text)
        {
            var found = Get(idName);
            if (PreferenceOf(found) is AndroidX.Preference.EditTextPreference)
            {
                Act(() => found.PerformClick());
                var field = _device.Main.Invoke(() => Roots().SelectMany(All).OfType<EditText>().First());
                Act(() => field.Text = text);
                Button("OK");
                return;
            }

            var view = found as TextView ?? throw new InvalidOperationException(idName + " is no text field");
            Act(() =>
            {
                // The finger taps the field first, as a user does: the value views learn from that touch which field
                // is being edited (ObservationViewPager), and save it when it loses the focus.
                view.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 0, 0, MetaKeyStates.None));
                view.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, 0, 0, MetaKeyStates.None));
                view.RequestFocus();
                view.Text = text;
            });
        }

        /// <summary>The keyboard's action key (Done, Search, Go...) on a text field.</summary>
        public void EditorAction(string idName, Android.Views.InputMethods.ImeAction action = Android.Views.InputMethods.ImeAction.Done)
        {
            var view = Get(idName) as TextView ?? throw new InvalidOperationException(idName + " is no text field");
            Act(() => view.OnEditorAction(action));
        }

        /// <summary>Taps row n of a list (ListView, RecyclerView) or picks entry n of a spinner.</summary>
        public void Row(string idName, int n)
        {
            var view = Get(idName);
            Act(() =>
            {
                switch (view)
                {
                    case AbsSpinner spinner:
                        spinner.SetSelection(n);
                        break;
                    case AdapterView list:
                        list.PerformItemClick(list.GetChildAt(n - list.FirstVisiblePosition), n, list.GetItemIdAtPosition(n));
                        break;
                    case RecyclerView recycler:
                        recycler.ApplyPendingUpdates();
                        var holder = recycler.FindViewHolderForAdapterPosition(n) ?? throw new InvalidOperationException(idName + " has no row " + n);
                        holder.ItemView.PerformClick();
                        break;
                    default:
                        throw new InvalidOperationException(idName + " is no list");
                }
            });
        }

        /// <summary>Selects a menu item by its title: the popup menu, the contextual bar, else the top activity's
        /// options menu (or android.R.id.home for "home"/"up").</summary>
        public void Menu(string title)
        {
            Act(() =>
            {
                var popup = AndroidX.AppCompat.Widget.PopupMenu.Shown.LastOrDefault();
                var popupItem = popup == null ? null : FindItem(popup.Menu, title);
                if (popupItem != null)
                {
                    popup.ClickItem(popupItem);
                    return;
                }

                var mode = ActionMode;
                var modeItem = mode == null ? null : FindItem(mode.Menu, title);
                if (modeItem != null)
                {
                    mode.ClickItem(modeItem);
                    return;
                }

                var activity = _device.Top ?? throw new InvalidOperationException("No activity");
                var item = FindItem(_device.OptionsMenu(activity), title);
                if (item == null && (title.Equals("home", StringComparison.OrdinalIgnoreCase) || title.Equals("up", StringComparison.OrdinalIgnoreCase)))
                {
                    item = new Android.Views.Menu(activity).Add(0, Android.Resource.Id.Home, 0, title);
                }

                if (item == null)
                {
                    throw new InvalidOperationException("No menu item " + title);
                }

                if (!(item is MenuItem menuItem && menuItem.Invoke()))
                {
                    activity.PerformOptionsItemSelected(item);
                }
            });
        }

        private static IMenuItem FindItem(IMenu menu, string title)
        {
            if (menu == null)
            {
                return null;
            }

            for (var i = 0; i < menu.Size(); i++)
            {
                var item = menu.GetItem(i);
                if (item.IsVisible && string.Equals(item.ToString(), title, StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }

                var sub = item.HasSubMenu ? FindItem(item.SubMenu, title) : null;
                if (sub != null)
                {
                    return sub;
                }
            }

            return null;
        }

        /// <summary>Presses a button of the top dialog by its text (or a list entry of it), else a snackbar's action.</summary>
        public void Button(string text)
        {
            Act(() =>
            {
                var dialog = Dialog.TopDialog;
                if (dialog != null)
                {
                    var index = dialog.ItemTexts.ToList().FindIndex(t => string.Equals(t, text, StringComparison.OrdinalIgnoreCase));
                    if (dialog.ButtonTexts.Any(t => string.Equals(t, text, StringComparison.OrdinalIgnoreCase)) ? dialog.PressButton(dialog.ButtonTexts.First(t => string.Equals(t, text, StringComparison.OrdinalIgnoreCase))) : index >= 0 && dialog.ChooseItem(index))
                    {
                        return;
                    }
                }

                var snackbar = Snackbar.Shown.LastOrDefault(s => string.Equals(s.ActionText, text, StringComparison.OrdinalIgnoreCase));
                if (snackbar == null)
                {
                    throw new InvalidOperationException("No button " + text);
                }

                snackbar.PerformAction();
            });
        }

        /// <summary>Runs the user's action on the main thread, then waits until the app is idle again.</summary>
        public void Act(Action action)
        {
            _device.Main.Invoke(action);
            _device.Main.WaitUntilIdle();
        }

        /// <summary>The screen as text: the top activity, its menu, each view with an id or a text, lists row by row,
        /// then the dialog, contextual bar, popup menu, snackbars and toasts shown since the last look.</summary>
        public string Render()
        {
            return _device.Main.Invoke(() =>
            {
                var b = new StringBuilder();
                var top = _device.Top;
                if (top == null)
                {
                    return "(no activity: the app is closed)\n";
                }

                var title = string.IsNullOrEmpty(top.Title) ? AppResources.Text(System.Reflection.CustomAttributeExtensions.GetCustomAttribute<ActivityAttribute>(top.GetType())?.Label) : top.Title;
                b.Append("== ").Append(top.GetType().Name).Append(string.IsNullOrEmpty(title) ? string.Empty : ": " + title).Append(" ==\n");
                AppendMenu(b, "menu", _device.OptionsMenu(top));
                Append(b, top.Window.DecorView, 0);
                var dialog = Dialog.TopDialog;
                if (dialog != null)
                {
                    b.Append("-- dialog");
                    b.Append(dialog.TitleText == null ? string.Empty : ": " + dialog.TitleText).Append(" --\n");
                    if (dialog.MessageText != null)
                    {
                        b.Append(dialog.MessageText).Append('\n');
                    }

                    for (var i = 0; i < dialog.ItemTexts.Count; i++)
                    {
                        b.Append("  (").Append(i).Append(") ").Append(dialog.ItemTexts[i]).Append('\n');
                    }

                    var view = Roots().FirstOrDefault();
                    if (view != null && view != top.Window.DecorView)
                    {
                        Append(b, view, 1);
                    }

                    b.Append("  buttons: ").Append(string.Join(" ", dialog.ButtonTexts.Select(t => "[" + t + "]"))).Append('\n');
                }

                var mode = ActionMode;
                if (mode != null)
                {
                    AppendMenu(b, "action mode " + mode.Title, mode.Menu);
                }

                var popup = AndroidX.AppCompat.Widget.PopupMenu.Shown.LastOrDefault();
                if (popup != null)
                {
                    AppendMenu(b, "popup", popup.Menu);
                }

                foreach (var snackbar in Snackbar.Shown)
                {
                    b.Append("snackbar: ").Append(snackbar.Text).Append(snackbar.ActionText == null ? string.Empty : " [" + snackbar.ActionText + "]").Append('\n');
                }

                string[] toasts;
                lock (Toast.Shown)
                {
                    toasts = Toast.Shown.Skip(_toastsSeen).ToArray();
                    _toastsSeen = Toast.Shown.Count;
                }

                foreach (var toast in toasts)
                {
                    b.Append("toast: ").Append(toast).Append('\n');
                }

                return b.ToString();
            });
        }

        private static void AppendMenu(StringBuilder b, string name, IMenu menu)
        {
            var titles = new List<string>();
            for (var i = 0; menu != null && i < menu.Size(); i++)
            {
                if (menu.GetItem(i).IsVisible)
                {
                    titles.Add(menu.GetItem(i).ToString());
                }
            }

            if (titles.Count > 0)
            {
                b.Append(name).Append(": ").Append(string.Join(" | ", titles)).Append('\n');
            }
        }

        private static void Append(StringBuilder b, View view, int depth)
        {
            if (view.Visibility == ViewStates.Gone)
            {
                return;
            }

            // The entry of a preference: one line, named by the preference's key, with its kind (a ListPreference opens
            // a choice, an EditTextPreference takes `type KEY TEXT`).
            var preference = PreferenceOf(view);
            if (preference != null)
            {
                b.Append(new string(' ', depth * 2)).Append(preference.Key ?? "-").Append("  ").Append(preference.GetType().Name);
                foreach (var shown in All(view).OfType<TextView>().Where(t => !(t is CompoundButton) && t.Visibility == ViewStates.Visible && !string.IsNullOrEmpty(t.Text)))
                {
                    b.Append("  \"").Append(shown.Text.Replace("\n", "\\n")).Append('"');
                }

                var toggle = All(view).OfType<CompoundButton>().FirstOrDefault();
                b.Append(toggle == null ? string.Empty : toggle.Checked ? "  [x]" : "  [ ]").Append(view.Enabled ? string.Empty : "  disabled").Append('\n');
                return;
            }

            var id = view.Id == View.NoId || view.Id >> 24 == 1 ? null : AppResources.IdName(view.Id);
            // A view built in code is named by its content description (e.g. the search box "etxtSearch").
            id = id ?? (string.IsNullOrEmpty(view.ContentDescription) ? null : view.ContentDescription);
            var text = TextOf(view);
            var rows = Rows(view);
            if (id != null || !string.IsNullOrEmpty(text))
            {
                b.Append(new string(' ', depth * 2)).Append(id ?? "-").Append("  ").Append(view.GetType().Name);
                if (!string.IsNullOrEmpty(text))
                {
                    b.Append("  \"").Append(text.Replace("\n", "\\n")).Append('"');
                }

                if (view is TextView field && string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(field.Hint))
                {
                    b.Append("  (").Append(field.Hint).Append(')');
                }

                if (view is CompoundButton check)
                {
                    b.Append(check.Checked ? "  [x]" : "  [ ]");
                }

                if (!view.Enabled)
                {
                    b.Append("  disabled");
                }

                if (view.Visibility == ViewStates.Invisible)
                {
                    b.Append("  invisible");
                }

                if (rows != null)
                {
                    b.Append("  ").Append(rows.Count).Append(" rows");
                }

                b.Append('\n');
                depth++;
            }

            if (rows != null)
            {
                for (var i = 0; i < rows.Count; i++)
                {
                    var texts = All(rows[i]).Where(v => v.Visibility == ViewStates.Visible).Select(v => v is CompoundButton c ? (c.Checked ? "[x] " : "[ ] ") + TextOf(v) : TextOf(v)).Where(t => !string.IsNullOrEmpty(t));
                    b.Append(new string(' ', depth * 2)).Append('[').Append(i).Append("] ").Append(string.Join(" | ", texts)).Append('\n');
                }

                return;
            }

            if (view is ViewGroup group)
            {
                foreach (var child in group.Children)
                {
                    Append(b, child, depth);
                }
            }
        }

        /// <summary>The rows of a list view, or null for other views.</summary>
        private static IReadOnlyList<View> Rows(View view)
        {
            switch (view)
            {
                case AbsSpinner _:
                    return null;
                case AdapterView list:
                    return list.Children;
                case RecyclerView recycler:
                    return recycler.ViewHolders.Select(h => h.ItemView).ToArray();
                default:
                    return null;
            }
        }

        private static string TextOf(View view)
        {
            if (view is TextView textView)
            {
                return textView.Text;
            }

            // A spinner shows its selected entry.
            if (view is AbsSpinner spinner)
            {
                return spinner.SelectedItem?.ToString();
            }

            return view.GetType().GetProperty("Title", typeof(string))?.GetValue(view) as string;
        }

        /// <summary>The shown views from this one down, depth first, the rows of lists included.</summary>
        private static IEnumerable<View> AllWithRows(View view)
        {
            if (view.Visibility == ViewStates.Gone)
            {
                yield break;
            }

            yield return view;
            var children = Rows(view) ?? (view as ViewGroup)?.Children ?? (IReadOnlyList<View>)Array.Empty<View>();
            foreach (var v in children.SelectMany(AllWithRows))
            {
                yield return v;
            }
        }

        /// <summary>The preference whose entry the view is (PreferenceFragmentCompat's list), or null.</summary>
        private static AndroidX.Preference.Preference PreferenceOf(View view)
        {
            return view.Tag as AndroidX.Preference.Preference;
        }

        /// <summary>The view and every view under it, depth first.</summary>
        public static IEnumerable<View> All(View view)
        {
            yield return view;
            if (view is ViewGroup group)
            {
                foreach (var child in group.Children)
                {
                    foreach (var v in All(child))
                    {
                        yield return v;
                    }
                }
            }
        }
    }
}
