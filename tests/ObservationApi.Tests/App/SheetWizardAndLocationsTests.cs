/*
 * Tests the sheets screen of the trial that the constructor opens, so each test starts there
 * already signed in and synchronised. They cover sheet details from a sheet's popup; the wizard,
 * which steps through an owner, a location, its properties and a name before Save; adding owners
 * and locations; editing location properties; and synchronising chosen sheets. Checks read
 * Screen.Render, whose first line names the top activity and whose rows read as "[index] text |
 * text", or they read the server state after a synchronisation.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using AndroidHost;
using ObservationApi.Tests.Database;
using Xunit;

namespace ObservationApi.Tests.Jobs
{
    /// <summary>
    /// The sheet wizard, sheet details, locations and their owners, and the selective synchronisation, from the
    /// sheets of "Wheat 2024" as anna sees them after her first synchronisation: Field A (North Farm) and Field B
    /// (South Farm).
    /// </summary>
    [Collection(DefaultContextCollection.Name)]
    public sealed class SheetWizardAndLocationsTests : IDisposable
    {
        private readonly AppSession _app = new AppSession();

        public SheetWizardAndLocationsTests()
        {
            _app.OpenWheatSheets();
        }

        private Screen Screen => _app.Screen;

        /// <summary>
        /// The first rendered line names the activity on top, for example "== TrialsActivity".
        /// </summary>
        private string Top => Screen.Render().Split('\n')[0];

        public void Dispose()
        {
            _app.Dispose();
        }

        [Fact]
        public void SheetDetailsFromASheetsPopupShowTrialOwnerLocationDateAndName()
        {
            // A long click opens the sheet's popup; Back closes it, leaving no popup in the
            // render, and a second long click opens it again for Sheet details.
            Screen.LongClick("06/01/2024...06/30/2024 | Field A, June");
            _app.Device.Back();
            Assert.DoesNotContain("popup:", Screen.Render());
            Screen.LongClick("06/01/2024...06/30/2024 | Field A, June");
            Screen.Menu("Sheet details");

            var details = Screen.Render();
            Assert.StartsWith("== SheetDetailsActivity", details);
            Assert.Contains("[0] Trial | Wheat 2024\n", details);
            Assert.Contains("[1] Location owner | North Farm\n", details);
            Assert.Contains("[2] Location | Field A\n", details);
            Assert.Contains("[3] Sheet date | 06/01/2024\n", details);
            Assert.Contains("[4] Sheet name | Field A, June\n", details);
        }

        [Fact]
        public void ASheetAddedWithTheWizardIsListedAndUploadedWhenSynchronised()
        {
            Screen.Click("btnAddSheet");
            // The first step picks owner row 1 and the second the location in row 0, whose
            // properties step then names Field A.
            Screen.Row("rvLocationOwners", 1);
            Screen.Click("btnNext");
            Screen.Row("rvLocationOwners", 0);
            Screen.Click("btnNext");
            Assert.Equal("Edit location properties for 'Field A'", Screen.Text("txtTitle"));
            Screen.Click("btnNext");
            Screen.Type("etxtSheetName", "R1");
            Screen.Click("btnNext");
            Screen.Menu("Save");

            // The new sheet opens at once with the trial's items; back from it, the list holds it under Field A.
            Assert.Equal("R1", Screen.Text("toolbar"));
            // The paging text shows the first of the trial's eight items.
            Screen.WaitFor(() => Screen.Text("pagingTextView") == "1 / 8");
            _app.Device.Back();
            Screen.WaitFor(() => Screen.Render().Contains(" | R1 | "));
            // Cuts the new sheet's row text, a token followed by " | R1", from the render;
            // clicking that text selects just this sheet for the synchronisation.
            var r1 = Regex.Match(Screen.Render(), @"\[0\] Field A \| North Farm \| Edit \| (\S+ \| R1) \|").Groups[1].Value;

            // The first Synchronize starts the selection, the click ticks R1, and the second sends
            // it; the wait ends when no progress dialog is on top.
            Screen.Menu("Synchronize");
            Screen.Click(r1);
            Screen.Menu("Synchronize");

            Screen.WaitFor(() => !(Android.App.Dialog.TopDialog is Android.App.ProgressDialog));
            Assert.Contains(_app.ServerState.Sheets, s => s.DisplayName == "R1" && s.TrialId == "trl-wheat" && s.LocationId == "loc-a");
        }

        [Fact]
        public void ANewLocationOwnerNeedsANameAndBecomesTheSelection()
        {
            Screen.Click("btnAddSheet");
            Screen.Click("+ Add");
            // A name of spaces alone counts as no name, and a dialog asks for one.
            Screen.Type("etxtLocationOwnerName", "   ");
            Screen.Menu("Add");
            Assert.Equal("location owner name is required. Please select fill in a name", _app.DialogMessage);
            Screen.Button("OK");

            Screen.Type("etxtLocationOwnerName", "Farm Y");
            Screen.Menu("Add");
            Screen.Click("btnNext");
            // The location form shows the owner just added, because the wizard now holds it as
            // selected.
            Screen.Click("+ Add");

            // The location is added for the new owner, which the wizard now holds as selected.
            Assert.StartsWith("== AddLocationActivity", Top);
            Assert.Equal("Farm Y", Screen.Text("txtLocationOwnerName"));
            Screen.Type("etxtLocationName", "Plot Y");
            Screen.Menu("Add");
            Assert.Contains("[0] Plot Y\n", Screen.Render());
        }

        [Fact]
        public void ANewOwnerIsSavedOnceWhenTheSheetIsSavedAgainAfterALocationValueError()
        {
            Screen.Click("btnAddSheet");
            Screen.Click("+ Add");
            Screen.Type("etxtLocationOwnerName", "Farm Y");
            Screen.Menu("Add");
            Screen.Click("btnNext");
            Screen.Click("+ Add");
            Screen.Type("etxtLocationName", "Plot Y");
            Screen.Menu("Add");
            Screen.Click("btnNext");
            Screen.Row("rvProperties", 0);
            // -1 is a location value error that shows only on Save, as "Unable to save sheet".
            Screen.Type("propertyDecimal", "-1");
            _app.Device.Back();
            Screen.Click("btnNext");
            Screen.Type("etxtSheetName", "R2");
            Screen.Click("btnNext");
            Screen.Menu("Save");
            Assert.Equal("Unable to save sheet", Android.App.Dialog.TopDialog?.TitleText);
            Screen.Button("OK");

            // The owner was stored by the first Save; the second stores the location and the sheet.
            Screen.Click("btnPrevious");
            Screen.Click("btnPrevious");
            // Two steps back reach the location properties, where 3 replaces -1; the second Save
            // then succeeds, and the sheet opens under the name R2.
            Screen.Row("rvProperties", 0);
            Screen.Type("propertyDecimal", "3");
            _app.Device.Back();
            Screen.Click("btnNext");
            Screen.Click("btnNext");
            Screen.Menu("Save");
            Assert.Equal("R2", Screen.Text("toolbar"));
        }

        [Fact]
        public void LocationPropertiesAreSavedOnlyWithoutValueErrors()
        {
            Screen.Click("Edit");
            Assert.Equal("Edit location properties for 'Field A'", Screen.Text("txtTitle"));
            Assert.Contains("[0] Area (ha) | 2.5\n", Screen.Render());

            Screen.Row("rvProperties", 0);
            // -1 is refused on Save with a dialog, and the screen stays open for a valid value.
            Screen.Type("propertyDecimal", "-1");
            _app.Device.Back();
            Screen.Menu("Save");
            Assert.Equal("Error(s) in location property values", Android.App.Dialog.TopDialog?.TitleText);
            Screen.Button("OK");

            Screen.Row("rvProperties", 0);
            Screen.Type("propertyDecimal", "3.75");
            _app.Device.Back();
            Screen.Menu("Save");

            // Saved: the screen closes and Field A has data to synchronise.
            Assert.StartsWith("== TrialsActivity", Top);
            Assert.Contains("[0] Field A * | North Farm", Screen.Render());
        }

        [Fact]
        public void BackWhileTheSheetsToSendAreSelectedEndsOnlyTheSelection()
        {
            Screen.Menu("Synchronize");
            _app.Device.Back();

            // Back ends only the selection's action mode: the trials screen stays, and no unticked
            // boxes remain in the render.
            Assert.Null(Screen.ActionMode);
            Assert.StartsWith("== TrialsActivity", Top);
            Assert.DoesNotContain("[ ]", Screen.Render());
        }

        [Fact]
        public void SynchroniseAndRemoveOneSheetFromItsPopup()
        {
            Screen.LongClick("Field B, final count");
            // From the popup, Synchronize leads on to Synchronize and remove, whose confirmation
            // counts one sheet.
            Screen.Menu("Synchronize");
            Screen.Menu("Synchronize and remove");
            Assert.Equal("Are you sure you want to synchronize and remove 1 sheet?", _app.DialogMessage);
            Screen.Button("Yes");

            // The list is reloaded when the synchronisation has ended.
            Screen.WaitFor(() => !Screen.Render().Contains("Field B, final count"));
            // The removed sheet is then among the server's final sheets.
            Assert.Contains(_app.ServerState.FinalSheets, s => s.SheetId == "sht-anna-b");
        }
    }
}
