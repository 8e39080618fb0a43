/*
 * Works the refine screens reached from a sheet's observation screen: the item filter, the items
 * chosen on a sheet's first open, and the visible properties. OpenSheet taps the trial row, finds
 * on the main thread the sheet card whose text contains the given name, clicks its clickable
 * layout, and waits until the items list has rows and the main thread is idle. ItemNames reads the
 * first text of each row, so the tests can compare the list order after Done. Other checks look at
 * dialog messages and at which activity is on top.
 */
using System;
using System.Linq;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.Refine;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using ObservationApi.Tests.Database;
using Xunit;

namespace ObservationApi.Tests.Jobs
{
    /// <summary>
    /// Sorting and filtering a sheet's items, choosing the items of the working filter,
    /// and choosing the visible properties, from a sheet's observation screen of the seeded user.
    /// </summary>
    [Collection(DefaultContextCollection.Name)]
    public sealed class RefineFilterAndPropertiesTests : IDisposable
    {
        private readonly AppSession _app = new AppSession();

        private AndroidHost.Screen Screen => _app.Screen;

        /// <summary>Opens "Wheat 2024" and taps the sheet whose name shows the text, then waits until its items are listed.</summary>
        private void OpenSheet(string sheetName)
        {
            Screen.Row("lvTrials", 2);
            // Among all views under the screen's roots, keeps the sheet cards holding a TextView
            // with the name, then takes the first clickable LinearLayout inside them; First throws
            // if none matches.
            var row = _app.Device.Main.Invoke(() => Screen.Roots().SelectMany(AndroidHost.Screen.All).OfType<SheetCardViewItem>()
                .Where(s => AndroidHost.Screen.All(s).OfType<TextView>().Any(t => t.Text != null && t.Text.Contains(sheetName)))
                .SelectMany(AndroidHost.Screen.All).OfType<LinearLayout>().First(v => v.Clickable));
            Screen.Act(() => row.PerformClick());
            Screen.WaitFor(() => ItemNames().Length > 0);
            // Waiting for idle lets work posted after the list first fills run before the test
            // goes on.
            _app.Device.Main.WaitUntilIdle();
        }

        /// <summary>The names in the items list (the first text of each row).</summary>
        private string[] ItemNames()
        {
            var list = Screen.Find<RecyclerView>("rvItems");
            // Returns an empty array while the list is not on screen; First throws if a row has no
            // TextView.
            return _app.Device.Main.Invoke(() => list == null
                ? new string[0]
                : list.ViewHolders.Select(h => AndroidHost.Screen.All(h.ItemView).OfType<TextView>().First().Text).ToArray());
        }

        [Fact]
        public void AHasValueFilterWithoutValuesIsResetAndBackDropsTheUnconfirmedFilter()
        {
            _app.SignInAndSynchronise();
            OpenSheet("Field B, final count");

            Screen.Click("btnFilter");
            // Row 2 of the property spinner is Plant height with Has value as its operator; here
            // that gives no results, so after the dialog the filter is reset and all six items
            // return in their usual order.
            Screen.Row("spFilterProperty", 2);
            Assert.Equal("Plant height (cm)", Screen.Text("spFilterProperty"));
            Assert.Equal("Has value", Screen.Text("spFilterOperator"));
            Screen.Menu("Done");
            Assert.Equal("Selected item property value filter gave no results. Filter has been reset.", _app.DialogMessage);
            Screen.Button("OK");
            Assert.Equal(new[] { "Plot 101", "Plant 1", "Plant 2", "Plot 102", "Plot 103", "Plot 104" }, ItemNames());

            // A property chosen and then left with Back is not kept: reopening the filter shows
            // None.
            Screen.Click("btnFilter");
            Screen.Row("spFilterProperty", 3);
            _app.Device.Back();
            Screen.Click("btnFilter");
            Assert.Equal("None", Screen.Text("spFilterProperty"));
        }

        [Fact]
        public void TheItemsChosenOnTheSheetsFirstOpenAreTheOnlyOnesShownUntilTheSelectionIsCleared()
        {
            _app.SignInAndSynchronise();
            // Setting the flag on the default context makes the first open of a sheet go straight
            // to the item selection.
            ObservationApiContextManager.Instance.GetDefaultContext().Settings.ShowItemsFilterOnOpeningSheet = true;
            OpenSheet("Field A, June");

            // Field A has one sheet, so its first open asks for the items at once, without the filter options.
            Screen.WaitFor(() => _app.Device.Top is RefineFilterActivity);
            Assert.DoesNotContain("spFilterProperty", Screen.Render());
            // Ticking row 1 keeps only Plot 102; btnClear later drops the selection, and all six
            // rows are listed again.
            Screen.Row("rvItems", 1);
            Screen.Menu("Done");
            Assert.Equal(new[] { "Plot 102" }, ItemNames());

            Screen.Click("btnFilter");
            Screen.Click("btnClear");
            Screen.Menu("Done");
            Assert.Equal(new[] { "Plot 101", "Plant 1", "Plant 2", "Plot 102", "Plot 103", "Plot 104" }, ItemNames());
        }

        [Fact]
        public void UntickingAllItemPropertiesIsRefused()
        {
            _app.SignInAndSynchronise();
            OpenSheet("Field A, June");

            Screen.Click("btnSelectProperties");
            // All eight rows start ticked, so one tap on each unticks every property; Done is then
            // refused with a dialog, and the properties screen stays on top.
            for (var i = 0; i < 8; i++)
            {
                Screen.Row("rvItemProperties", i);
            }

            Screen.Menu("Done");
            Assert.Equal("Properties", Android.App.Dialog.TopDialog?.TitleText);
            Assert.Equal("Please enable at least one property for items", _app.DialogMessage);
            Screen.Button("Ok");
            Assert.True(_app.Device.Top is SelectPropertiesActivity);
        }

        public void Dispose()
        {
            _app.Dispose();
        }
    }
}
