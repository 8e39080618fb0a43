/*
 * Covers data that ships with the app: default translation texts, the tips file, and the database
 * created on a first start. Tests that need the default context open an App, which registers it
 * and unregisters it at the end of the using block.
 */
using System.IO;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.TipsModels;
using NORVEVIA.ObservationApi.Client.Core.Translations;
using Xunit;

namespace ObservationApi.Tests.Database
{
    [Collection(DefaultContextCollection.Name)]
    public class DataFileTests
    {
        [Fact]
        public void TranslatorGivesTheDefaultTextForAKeyAndTheKeyItselfOtherwise()
        {
            // Known keys give their default text, and the Capitalized style gives a leading
            // capital. A key with no entry comes back unchanged as its own text.
            var translator = new Translator("Quaviren", null);

            Assert.Equal("location owner", translator.Translate(TranslatorConstants.LocationOwner));
            Assert.Equal("Context information", translator.Translate(TranslatorConstants.ContextInformations, TranslationOutputStyle.Capitalized));
            Assert.Equal("no-such-key", translator.Translate(new Translatable("no-such-key")));
        }

        [Fact]
        public void TipsLoaderGivesTheAndroidTips()
        {
            // TipsLoader runs inside an App so the default context is registered while the tips
            // are read.
            using (new App())
            {
                var tips = TipsLoader.GetTipsCollection().Tips;
                Assert.NotEmpty(tips);
                Assert.All(tips, tip => Assert.True(tip.Android && tip.Title.Length > 0));
            }
        }

        [Fact]
        public void FreshAppStartsAndStartsAgainWithoutDatabaseUpgrade()
        {
            using (var app = new App())
            {
                app.Start();
                Assert.True(Directory.Exists(app.Settings.PersonalDirectory));

                // Opens and disposes a DbContext so the second Start runs against a database that
                // has been used once. That start must find it already at the current DBVersion.
                using (app.Db())
                {
                }

                app.Start();
                Assert.False(app.Context.IsDatabaseVersionSmallerThen(VersionInfo.CurrentVersion.DBVersion));
            }
        }
    }
}
