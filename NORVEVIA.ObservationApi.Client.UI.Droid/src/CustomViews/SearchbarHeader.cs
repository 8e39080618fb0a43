/*
 * Wraps a search field and its clear button into an observable of search terms. On each
 * subscription it wires the clear button to empty the field. Whenever the text changes, it pushes
 * the field's trimmed text, split on single spaces, to the subscriber.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using System.Reactive;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews
{
    public class SearchbarHeader : Fragment
    {
        public static SearchbarHeader Create()
        {
            return (new SearchbarHeader());
        }

        public AnonymousObservable<List<string>> Bind(EditText searchbarEdittext, Button searchbarClearButton)
        {
            return new AnonymousObservable<List<string>>(strings =>
            {
                searchbarClearButton.Click += delegate
                {
                    searchbarEdittext.Text = "";
                };
                // Splitting on ' ' keeps empty entries: empty text yields one empty string, and "a
                // b" yields "a", "", "b".
                searchbarEdittext.WhenAnyValue(x => x.Text).Select(value => value.ToString().Trim().Split(' ').ToList()).Subscribe(strings);

                return Disposable.Create(() => { });
            });

        }
    }
}
