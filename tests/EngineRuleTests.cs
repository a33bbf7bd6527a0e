/*
 * Tests TelleFen pieces that need no game: collisions between Counted objects built with a null
 * owner, collections stored and restored through FileHandler, dialog and caption fades counted in
 * updates, and a tile map read from Data/Map.txt. The class is outside the "Game" collection, so
 * it never touches the shared fixture.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TelleFen;
using Xunit;

namespace GalaxyRaiders.Tests
{
    /// <summary>
    /// TelleFen's rules that need no running game: collisions, stored collections, dialogs and tile maps.
    /// </summary>
    public class EngineRuleTests
    {
        /// <summary>
        /// Counts the impacts it receives so a test can see that both sides of a hit were told.
        /// </summary>
        private class Counted : CollidableObject
        {
            public int Impacts;
            public Counted(float X, float Y) : base(null) { Position = new Vector2(X, Y); Visible = true; }
            public override void HandleImpact(CollidableObject ImpactedObject) { Impacts++; }
        }

        /// <summary>
        /// Joins "Test_Collection" through its base constructor. PrepareForStorage adds V after the
        /// base's own settings, and RecoverFromRestore reads V back.
        /// </summary>
        private class Stored : StoreableObject
        {
            public int Value;
            public Stored(string Name) : base(Name, "Test_Collection") { }
            public override void PrepareForStorage() { base.PrepareForStorage(); AddStoredSetting("V", Value); }
            public override void RecoverFromRestore() { Value = GetStoredSetting<int>("V"); }
        }

        /// <summary>
        /// A Counted with only a radius, or only a square area, as its shape.
        /// </summary>
        private static Counted Circle(float X, float Y, float Radius) { Counted C = new Counted(X, Y); C.SetCollisionRadius(Radius); return C; }
        private static Counted Box(float X, float Y, int Side) { Counted C = new Counted(X, Y); C.SetCollisionArea(new Rectangle(0, 0, Side, Side)); return C; }

        [Fact]
        public void CirclesAndRectanglesCollideWhenTheyOverlap()
        {
            // Two radius-10 circles hit at 10 and 18 apart but not at 20. Touching is not a
            // collision.
            Assert.NotNull(Circle(0, 0, 10).CheckCollision(Circle(10, 0, 10)));
            Assert.NotNull(Circle(0, 0, 10).CheckCollision(Circle(18, 0, 10)));
            Assert.Null(Circle(0, 0, 10).CheckCollision(Circle(20, 0, 10)));

            // These cases hold if the square is centred on Position. Box(100, 100, 20) then spans
            // 90 to 110, a radius-5 circle at 113 reaches 108 and hits, and one at 120 reaches
            // only 115.
            Assert.NotNull(Box(100, 100, 20).CheckCollision(Circle(113, 100, 5)));
            Assert.NotNull(Circle(113, 100, 5).CheckCollision(Box(100, 100, 20)));
            Assert.Null(Circle(120, 100, 5).CheckCollision(Box(100, 100, 20)));

            Assert.NotNull(Box(0, 0, 20).CheckCollision(Box(15, 15, 20)));
            Assert.Null(Box(0, 0, 20).CheckCollision(Box(25, 0, 20)));
        }

        [Fact]
        public void HiddenShapelessOrSelfNeverCollideAndAHitReachesBothSides()
        {
            Counted A = Box(0, 0, 20), B = Box(5, 0, 20);
            // An object never hits itself, a hidden object, or one with no shape set.
            Assert.Null(A.CheckCollision(A));
            B.Visible = false;
            Assert.Null(A.CheckCollision(B));
            Assert.Null(A.CheckCollision(new Counted(0, 0)));

            B.Visible = true;
            // HandleCollision skips the far box, returns the one it hit, and calls HandleImpact on
            // both sides.
            Assert.Same(B, A.HandleCollision(new CollidableObject[] { Box(100, 100, 10), B }));
            Assert.Equal(1, A.Impacts);
            Assert.Equal(1, B.Impacts);
        }

        [Fact]
        public void CollectionIsStoredAndRestoredThroughItsFile()
        {
            Stored First = new Stored("First") { Value = 1 }, Second = new Stored("Second") { Value = 2 };
            try
            {
                Assert.True(FileHandler.StoreCollectionAsFile("Test_Collection", "Test_Collection"));
                // Zeroing the values first shows the restore put them back, rather than leaving
                // them as they were.
                First.Value = Second.Value = 0;
                Assert.Equal(FileHandler.FileOpenResult.DataLoaded, FileHandler.RestoreCollectionFromFile("Test_Collection", "Test_Collection"));
                Assert.Equal(new[] { 1, 2 }, new[] { First.Value, Second.Value });
                // Names come back in the order the objects were stored.
                Assert.Equal(new List<string> { "First", "Second" }, FileHandler.LastLoadedObjectNames);
            }
            finally { First.Dispose(); Second.Dispose(); }

            // After both objects are disposed, storing again returns false.
            Assert.False(FileHandler.StoreCollectionAsFile("Test_Collection", "Test_Nothing"));
        }

        [Fact]
        public void OpenResultsTellMissingEmptyAndKeptFiles()
        {
            FileHandler.DeleteFile("Test_Missing");
            Assert.Equal(FileHandler.FileOpenResult.FileNotFound, FileHandler.LoadCollectionSettings("Test_Missing"));
            Assert.Null(FileHandler.LoadPipeDelimitedFile("Test_Missing"));
            // An empty list still writes a file, which reads back as NoData rather than
            // FileNotFound.
            FileHandler.SavePipeDelimitedFile("Test_Empty", new string[0], true);
            Assert.Equal(FileHandler.FileOpenResult.NoData, FileHandler.LoadCollectionSettings("Test_Empty"));

            Assert.True(FileHandler.SavePipeDelimitedFile("Test_Pipes", new[] { "a", "b" }, true));
            // A save passing false on an existing file returns false and leaves a and b in place.
            Assert.False(FileHandler.SavePipeDelimitedFile("Test_Pipes", new[] { "c" }, false));
            Assert.Equal(new List<string> { "a", "b" }, FileHandler.LoadPipeDelimitedFile("Test_Pipes"));
        }

        [Fact]
        public void DialogFadesInDisplaysThenClosesWithItsCaption()
        {
            string ClosedWith = null;
            // With FadeStep 0.25, fading in takes four updates and closing takes four. The
            // callback receives its caption only on the fourth closing update.
            Dialog Box = new Dialog(null, Caption => ClosedWith = Caption) { FadeStep = 0.25f };
            Box.AddCaption("Text", null, "", Vector2.Zero, Color.White, 1f, 0.5f, DialogText.Alignment.Center, false);
            Box.Activate();
            Assert.Equal(Dialog.DialogState.Starting, Box.State);
            for (int i = 0; i < 4; i++) Box.Update();
            Assert.Equal(Dialog.DialogState.Displaying, Box.State);
            // Activating while displaying leaves the state unchanged.
            Box.Activate();
            Assert.Equal(Dialog.DialogState.Displaying, Box.State);

            Box.Deactivate("OK");
            Assert.Equal(Dialog.DialogState.Closing, Box.State);
            for (int i = 0; i < 3; i++) Box.Update();
            Assert.Null(ClosedWith);
            Box.Update();
            Assert.Equal(Dialog.DialogState.Closed, Box.State);
            Assert.Equal("OK", ClosedWith);
        }

        [Fact]
        public void DialogItemsShowDimAndHideToTheirTargets()
        {
            DialogText Caption = new DialogText(null, "", Vector2.Zero, Color.White, 1f, 0.5f, DialogText.Alignment.Left, false);
            Assert.Equal(0f, Caption.Fade);
            Caption.Show(0.3f);
            // From 0 in steps of 0.3 the fade reads 0.3, 0.6, 0.9, then stops at 1.
            for (int i = 0; i < 4; i++) Caption.Update(Vector2.Zero);
            Assert.Equal(1f, Caption.Fade);
            Caption.Dim(0.3f);
            // Dimming from 1 gives 0.7 and then stops at 0.5, and a further update holds it there.
            for (int i = 0; i < 2; i++) Caption.Update(Vector2.Zero);
            Assert.Equal(0.5f, Caption.Fade);
            Caption.Update(Vector2.Zero);
            Assert.Equal(0.5f, Caption.Fade);
            Caption.Hide(0.3f);
            for (int i = 0; i < 2; i++) Caption.Update(Vector2.Zero);
            // Hiding from 0.5 gives 0.2 and then stops at 0.
            Assert.Equal(0f, Caption.Fade);
            Caption.Show(1f);
            // Reset drops the fade to 0 at once, without updates.
            Caption.Reset();
            Assert.Equal(0f, Caption.Fade);
        }

        [Fact]
        public void TileMapLoadsAMapFromATextFile()
        {
            TileMap Map = new TileMap(null) { TileDimensions = new Vector2(32, 16) };
            Map.Load("Data/Map.txt");
            Assert.Equal(new Point(3, 2), Map.MapDimensions);
            Assert.Equal(0, Map.GetTile(0, 0));
            Assert.Equal(5, Map.GetTile(2, 1));
            // A column outside the 3-by-2 map gives -1.
            Assert.Equal(-1, Map.GetTile(3, 0));
            Assert.Equal(new Vector2(64, 16), Map.GetTileObject(2, 1).Position);
            // With 32-by-16 tiles, tile (2, 1) sits at (64, 16), and point (70, 20) falls in
            // column 70 / 32 = 2 and row 20 / 16 = 1.
            Assert.Equal(new Point(2, 1), Map.TileFromWorldCoordinates(new Vector2(70, 20)));

            // Scrolled to a point, the map puts it at the centre of the upright screen, or stops at its edges
            Map.SetScrollOverspill(100);
            Map.SetScrollOrigin(new Vector2(500, 500));
            // 500 less half of 480 and half of 800 gives an origin of (260, 100).
            Assert.Equal(new Vector2(500 - 240, 500 - 400), Map.Origin);
            Map.SetScrollOrigin(new Vector2(5000, 5000));
            // The scroll stops at the map's 3 and 2 tiles plus an overspill of 100. The limit is
            // 3296 − 496 = 2800 across and 1632 − 808 = 824 down.
            Assert.Equal(new Vector2(103 * 32 - (480 + 16), 102 * 16 - (800 + 8)), Map.Origin);
        }
    }
}
