/*
 * Drives the body-map screens the way a user would. Each test opens the map from the care page,
 * reads the area colours, taps an area to reach its notes page, saves a comment or adds an
 * observation, and then checks the alert, the page it returns to and the rows written to the
 * database. The second test also changes the 'Body Map' set_pda value while logged out. It then
 * shows that after logging in again the notes can still be read, but both save buttons are
 * disabled.
 */
using System.Linq;
using HomeCareLogger.Views;
using Xamarin.Forms;
using Xunit;

namespace HomeCareLogger.Tests
{
    public class BodyMapTests : CareWorkTest
    {
        /// <summary>
        /// Areas that already hold observations are Red and empty areas are Green, as the
        /// assertions below show. Both colours use alpha 102, so a BackgroundColor only matches if
        /// all four channels are equal.
        /// </summary>
        static readonly Color Red = Color.FromRgba(255, 0, 0, 102), Green = Color.FromRgba(0, 255, 0, 102);

        /// <summary>
        /// Find throws and dumps the screen text if no area has this exact name, so a renamed area
        /// fails here rather than as a null later.
        /// </summary>
        bodymapobject Area(string name) => Find<bodymapobject>(b => b.getAreaName() == name);

        void OpenBodyMap()
        {
            LogInAs();
            OpenCarePage();
            Tap("Body Map");
            Pump();
            // Checking the page type right after the load means a failed navigation stops the test
            // here, not at a later tap.
            Assert.IsType<bodymap>(Screen);
        }

        [Fact]
        public void BodyMap_ObservationsRed_AddObservation_SaveComments()
        {
            OpenBodyMap();
            // The seeded map shows 40 tappable areas.
            Assert.Equal(40, All<bodymapobject>().Count);
            Assert.Equal(Red, Area("Right forearm (front)").BackgroundColor);
            Assert.Equal(Green, Area("Chest").BackgroundColor);

            Tap(Area("Right forearm (front)"));
            Pump();
            Assert.IsType<bodymapnotes>(Screen);
            Assert.True(Shows("Bruise 3cm"));
            Assert.True(Shows("Cream applied - "));
            Type(Entry(0), "Fading");
            Tap("Save Comments");
            Pump();
            // ExpectAlert answers with the alert's first button, which returns to the map, as the
            // next line checks.
            ExpectAlert("Body Map", "Comment successfully downloaded");
            Assert.IsType<bodymap>(Screen);
            // The newest comment on note 501 must hold the typed text and the user 'Manager'.
            Assert.Equal(new[] { "Fading", "Manager" }, Db("SELECT text, user FROM body_map_comments WHERE note_id = 501 ORDER BY id DESC LIMIT 1")[0]);

            Tap(Area("Chest"));
            Pump();
            Type(Find<Editor>(), "Rash under the left arm");
            Tap("Add Observation");
            Pump();
            ExpectAlert("Body Map", "Comment successfully downloaded");
            Assert.IsType<bodymap>(Screen);
            // Adding the first observation turns Chest from Green to Red, so the colour follows
            // whether the area has notes.
            Assert.Equal(Red, Area("Chest").BackgroundColor);
            // idx is 1 because this is the first note on an area that had none.
            Assert.Equal(new[] { "Rash under the left arm", "1", "Manager" },
                Db("SELECT n.text, n.idx, n.user FROM body_map_notes n JOIN body_map_areas a ON a.id = n.area_id WHERE a.name = 'Chest'")[0]);
            Tap(Area("Chest"));
            Pump();
            Assert.True(Shows("Rash under the left arm"));
        }

        [Fact]
        public void BodyMap_NothingTyped_NoDataToSave_AndBodyMap1_CannotAdd()
        {
            OpenBodyMap();
            Tap(Area("Right forearm (front)"));
            Pump();
            Tap("Save Comments");
            ExpectAlert("Body Map", "No Data to Save");
            Tap("Add Observation");
            ExpectAlert("Body Map", "No Data to Save");
            // The count is still the single seeded comment, so neither button wrote anything.
            Assert.Equal("1", Db("SELECT COUNT(*) FROM body_map_comments WHERE note_id = 501")[0][0]);
            Tap("Back");
            Tap("Back");
            Tap("Back");
            Tap("Back");
            LogOut(sync: false);
            // The setting is changed while logged out so that the next login reads the new value.
            Db("UPDATE set_pda SET value = 1 WHERE set_id = 1 AND name = 'Body Map'");
            LogInAs();
            OpenCarePage();
            Tap("Body Map");
            Pump();
            Tap(Area("Right forearm (front)"));
            Pump();
            Assert.True(Shows("Bruise 3cm"));
            // The existing note is still shown, but with the value 1 neither button can be used.
            Assert.False(Button("Add Observation").IsEnabled);
            Assert.False(Button("Save Comments").IsEnabled);
        }
    }
}
