/*
 * Opens the Field A sheet of Wheat 2024 and checks the grid overview, the context information, the
 * item-info footer and the item info screen by what their views show. Tap finds a shown TextView
 * by its text and clicks the nearest view upward that handles a click; Shown walks the visible
 * view tree, taking list rows from RecyclerView holders, and Rows joins each row's texts. View
 * work runs on the main thread through Invoke or Act.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using AndroidHost;
using AndroidX.RecyclerView.Widget;
using ObservationApi.Tests.Database;
using Xunit;

namespace ObservationApi.Tests.Jobs
{
    /// <summary>
    /// On the seeded sheet "Field A, June" of "Wheat 2024": the grid overview, the context
    /// information, the item-info footer with its settings and the extra item info, used as a user does.
    /// </summary>
    [Collection(DefaultContextCollection.Name)]
    public sealed class GridOverviewAndItemInfoTests : IDisposable
    {
        private readonly AppSession _app = new AppSession();

        private Screen Screen => _app.Screen;

        /// <summary>Signed in and synchronised, the trial "Wheat 2024" and its sheet at Field A opened: Plot 101 is shown.</summary>
        private void OpenSheetAtFieldA()
        {
            _app.OpenWheatSheets();
            Tap("06/01/2024...06/30/2024 | Field A, June");
            // Find is checked first, so Text is read only once the title view exists; Plot 101 is
            // the item shown first.
            Screen.WaitFor(() => Screen.Find("txtItemTitle") != null && Screen.Text("txtItemTitle") == "Plot 101 (P101)");
        }

        /// <summary>A finger on the words shown: the touch goes to the nearest view from there up that takes it.</summary>
        private void Tap(string text)
        {
            // The tree is read on the main thread; First throws when no shown TextView has exactly
            // this text.
            var shown = _app.Device.Main.Invoke(() => Screen.Roots().SelectMany(Shown).OfType<TextView>().First(t => t.Text == text));
            Screen.Act(() =>
            {
                // Climbs from the text through its parents until PerformClick reports a handled
                // click, so a text inside a row reaches the row's clickable view; a chain with no
                // handler ends at null with no click.
                for (var view = (View)shown; view != null && !view.PerformClick(); view = view.Parent as View)
                {
                }
            });
        }

        /// <summary>The shown views from this one down, the rows of lists included.</summary>
        private static IEnumerable<View> Shown(View view)
        {
            // Invisible and Gone views are skipped together with all their children.
            if (view.Visibility != ViewStates.Visible)
            {
                return Enumerable.Empty<View>();
            }

            // A RecyclerView gives the item views of its holders, any other ViewGroup its
            // children, and a plain view none.
            var children = view is RecyclerView list ? list.ViewHolders.Select(h => h.ItemView) : (view as ViewGroup)?.Children ?? Enumerable.Empty<View>();
            // Each view comes before its descendants, so texts come in tree order.
            return new[] { view }.Concat(children.SelectMany(Shown));
        }

        /// <summary>The rows of a list as shown: the texts of each row, joined by " | ".</summary>
        private string[] Rows(string listIdName)
        {
            var list = Screen.Find<RecyclerView>(listIdName);
            // Switches and check boxes are TextViews too, so they are dropped, as are empty texts;
            // an item without a variety thus reads Plot 103 | P103.
            return _app.Device.Main.Invoke(() => list.ViewHolders
                .Select(h => string.Join(" | ", Shown(h.ItemView).OfType<TextView>().Where(t => !(t is CompoundButton)).Select(t => t.Text).Where(t => !string.IsNullOrEmpty(t))))
                .ToArray());
        }

        private void Back()
        {
            _app.Device.Back();
        }

        [Fact]
        public void TheOverviewShowsTheItemsWithTheirValuesSavesAValueEditedInItsDialogAndPinsARow()
        {
            OpenSheetAtFieldA();
            Screen.Menu("Overview");

            // Plant 1 and Plant 2 are listed between Plot 101 and Plot 102.
            Assert.Equal(new[] { "Plot 101 | Variety Bjarne | P101", "Plant 1", "Plant 2", "Plot 102 | Variety Mirakel | P102", "Plot 103 | P103", "Plot 104 | P104" }, Rows("rvGridItems"));
            Assert.Equal("Bjarne | 72 | Green", Rows("recyclerView")[0]);

            // Tapping the value 72 opens its editor; Back closes it, and the row then shows the
            // saved 80.
            Tap("72");
            Screen.Type("propertyInteger", "80");
            Back();
            Assert.Equal("Bjarne | 80 | Green", Rows("recyclerView")[0]);

            Screen.Menu("Pin item");
            // Pinning shows the fixed-items list, unpinning hides it again.
            Assert.Equal(ViewStates.Visible, Screen.Find("rvFixedItems").Visibility);
            Screen.Menu("Unpin item");
            Assert.Equal(ViewStates.Gone, Screen.Find("rvFixedItems").Visibility);

            // Back on the observation screen the item shows the value edited in the overview.
            Back();
            Assert.Equal("ObservationActivity", _app.Device.Top.GetType().Name);
            Assert.Equal("80", Screen.Text("propertyInteger"));
        }

        [Fact]
        public void TheContextInformationShowsTheReferenceRowsBelowTheCurrentItemAndSavesItsValues()
        {
            OpenSheetAtFieldA();
            Screen.Menu("Context information");

            Assert.Equal("ContextInformationActivity", _app.Device.Top.GetType().Name);
            Assert.Equal("Plot 101 (P101)", Screen.Text("txtItemTitle"));
            // Only Plot 101 and Plot 102 are listed here, with reference values such as Previous
            // crop and Potatoes on the screen.
            Assert.Equal(new[] { "Plot 101", "Plot 102" }, Rows("rvGridItems"));
            Assert.Contains("Previous crop", Screen.Render());
            Assert.Contains("Potatoes", Screen.Render());

            Tap("72");
            Screen.Type("propertyInteger", "81");
            Back();
            // The value edited here, 81, replaces 72 in the pinned row and is also shown on the
            // observation screen after Back.
            Assert.Equal(new[] { "81 | Green" }, Rows("recyclerViewPinnedRows"));

            Back();
            Assert.Equal("81", Screen.Text("propertyInteger"));
        }

        [Fact]
        public void TheFooterShowsTheItemsExtraInfoAndThePropertiesTickedInItsSettings()
        {
            OpenSheetAtFieldA();
            Assert.Equal(new[] { "Block | 1", "Replicate | A" }, Rows("rvFooterItems"));

            Screen.Click("btnFooterSettings");
            // The footer starts switched on with no property ticked, so only the extra info Block
            // and Replicate is listed.
            Assert.True(Screen.Find<CompoundButton>("switchShowHideFooter").Checked);
            Assert.DoesNotContain(_app.Device.Main.Invoke(() => Shown(Screen.Find("rvProperties")).OfType<CompoundButton>().ToArray()), c => c.Checked);
            Tap("Plant height (cm)");
            Screen.Menu("Done");
            // The ticked property with its value, 72, comes before the extra info.
            Assert.Equal(new[] { "Plant height (cm) | 72", "Block | 1", "Replicate | A" }, Rows("rvFooterItems"));

            Screen.Click("btnFooterSettings");
            // Switching the footer off and leaving with Done hides the whole footer.
            Screen.Click("switchShowHideFooter");
            Screen.Menu("Done");
            Assert.Equal(ViewStates.Gone, Screen.Find("llItemInfoFooter").Visibility);
        }

        [Fact]
        public void ShowItemInfoListsTheExtraInfoOfTheSelectedItemOrSaysThereIsNone()
        {
            OpenSheetAtFieldA();
            Screen.Menu("Overview");

            Screen.Menu("Show item info");
            Assert.Equal("ItemInfoActivity", _app.Device.Top.GetType().Name);
            // The toolbar names the item selected in the overview, Plot 101 at first.
            Assert.Equal("Plot 101", Screen.Text("toolbar"));
            Assert.Equal(new[] { "Block | 1", "Replicate | A" }, Rows("rvItemExtraInfo"));

            Back();
            // Tapping Plot 102 in the overview selects it, and it has no extra info.
            Tap("Plot 102");
            Screen.Menu("Show item info");
            Assert.Equal("No extra info available for this item", Screen.Text("txtNoItemInfo"));
        }

        public void Dispose()
        {
            _app.Dispose();
        }
    }
}
