/*
 * Drives whole games through Session: each Fact hands Session.Play a script that presses buttons
 * on a virtual pad, lets the game run one update at a time, and reads LandmarkGame's private
 * fields by name through Get to check what followed. The state numbers are the ones these tests
 * assert: 0 loading, 1 title, 3 options, 4 play, 2 game over and 6 paused. ToOptions and ToPlay
 * are shared opening moves, so a script that calls them starts from a known screen.
 * RandomizeArray's test calls the game directly, and the processor test invokes the private
 * RayIntersectsModel by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Landmark
{
    /// <summary>
    /// One test per feature, each a scripted game with a virtual pad (see Session), then the rules
    /// that the features rest on.
    /// </summary>
    public class GameTests
    {
        // Title, then options on Start's release.
        static void ToOptions(Session s)
        {
            // A skips the loading screen. Tap holds each button for two updates and releases it
            // for two, so Start's release falls inside the tap.
            s.Tap(Session.A);
            s.Tap(Session.Start);
            Assert.Equal(3, s.State);
        }

        // Options, then play on the given difficulty.
        static void ToPlay(Session s, int difficulty)
        {
            ToOptions(s);
            // Each A tap raises difficulty by one from 0, so 3 needs three taps, and it reaches
            // Extreme only when Extreme isn't skipped.
            for (int i = 0; i < difficulty; i++)
                s.Tap(Session.A);
            s.Tap(Session.Start);
            Assert.Equal(4, s.State);
        }

        [Fact]
        public void Start_LoadingScreenWithMusicThenTitleAfter250Updates()
        {
            // nameof passes this method's own name, which Session.Main looks up with GetMethod in
            // the child process, so it must match the method exactly.
            Session.Play(nameof(Start_LoadingScreenWithMusicThenTitleAfter250Updates), s =>
            {
                Assert.Equal(0, s.State);
                Assert.True(s.Get<Cue>("musicCue").IsPlaying);
                Assert.Equal(new Point(1280, 720), s.game.GraphicsDevice.Viewport.Bounds.Size);
                // After 248 more updates the loading screen is still up; three more pass the
                // 250-update mark, which leaves slack for the update in which the script began.
                s.Step(248);
                Assert.Equal(0, s.State);
                s.Step(3);
                Assert.Equal(1, s.State);
            });
        }

        [Fact]
        public void Start_AOrStartSkipsTheLoadingScreen()
        {
            Session.Play(nameof(Start_AOrStartSkipsTheLoadingScreen), s =>
            {
                // Start is held, not tapped, so a single update shows that the press alone skips
                // loading.
                s.Button(Session.Start, true);
                s.Step();
                Assert.Equal(1, s.State);
            });
        }

        [Fact]
        public void Title_ReleasingStartOpensOptionsForThePadThatPressedIt()
        {
            Session.Play(nameof(Title_ReleasingStartOpensOptionsForThePadThatPressedIt), s =>
            {
                s.Tap(Session.A);
                // Pad 1 is player two. While Start is held, the title stays up, but
                // controllingPlayer is already set from the press.
                s.UsePad(1);
                s.Button(Session.Start, true);
                s.Step(2);
                Assert.Equal(1, s.State);
                Assert.Equal(PlayerIndex.Two, s.Get<PlayerIndex>("controllingPlayer"));
                s.Button(Session.Start, false);
                s.Step();
                Assert.Equal(3, s.State);
                // Player one's buttons no longer count.
                s.UsePad(0);
                // B on options returns to title when it counts, so the state staying at 3 shows
                // that player one's input is ignored.
                s.Tap(Session.B);
                Assert.Equal(3, s.State);
            });
        }

        [Fact]
        public void Options_ACyclesDifficultySkippingExtremeInTrialBReturnsStartPlays()
        {
            Session.Play(nameof(Options_ACyclesDifficultySkippingExtremeInTrialBReturnsStartPlays), s =>
            {
                ToOptions(s);
                Options options = s.Get<Options>("options");
                Assert.Equal(0, options.difficulty);
                SpriteBatch spriteBatch = s.Get<SpriteBatch>("spriteBatch");
                // The options screen must keep the same SpriteBatch object across updates rather
                // than replace it.
                s.Step(3);
                Assert.Same(spriteBatch, s.Get<SpriteBatch>("spriteBatch"));
                s.Tap(Session.A);
                Assert.Equal(1, options.difficulty);
                s.Tap(Session.A);
                Assert.Equal(2, options.difficulty);
                // In trial mode the third tap wraps from 2 back to 0, so Extreme is never offered.
                s.Tap(Session.A);
                Assert.Equal(0, options.difficulty);
                s.Tap(Session.B);
                Assert.Equal(1, s.State);
                s.Tap(Session.Start);
                Assert.Equal(3, s.State);
                // Two taps from 0 choose Hard, which deals 18 tiles; the sorted name lists are
                // equal, so the tiles hold exactly the Models entries, duplicates included.
                s.Tap(Session.A);
                s.Tap(Session.A);
                s.Tap(Session.Start);
                Assert.Equal(4, s.State);
                Assert.Equal(18, s.Tiles.Length);
                Assert.Equal(s.Get<string[]>("Models").OrderBy(m => m), s.Tiles.Select(t => t.name).OrderBy(m => m));
            });
        }

        [Fact]
        public void Play_CursorPicksAMissTurnsBackAndTheBoardAMatchStays()
        {
            Session.Play(nameof(Play_CursorPicksAMissTurnsBackAndTheBoardAMatchStays), s =>
            {
                // Normal deals 12 tiles, using the first 12 Models entries.
                ToPlay(s, 1);
                Assert.Equal(12, s.Tiles.Length);
                Assert.Equal(s.Get<string[]>("Models").Take(12).OrderBy(m => m), s.Tiles.Select(t => t.name).OrderBy(m => m));
                // The board turns at the start of play while pleaseRotate is set, and the cursor
                // isn't moved until that ends.
                s.Until(() => !s.Get<bool>("pleaseRotate"), "the first turn ends");

                Vector2 before = s.game.Position;
                // Ten updates of D-pad up raise the cursor by 50 pixels, 5 per update, within half
                // a pixel.
                s.Button(Session.DPadUp, true);
                s.Step(10);
                s.Button(Session.DPadUp, false);
                Assert.Equal(before.Y - 50, s.game.Position.Y, 0.5f);

                int[] tiles = s.PairAndOther(0);
                s.Pick(tiles[0]);
                Assert.True(s.Tiles[tiles[0]].picked);
                float rotation = s.Get<float>("rotationY");
                // A miss turns both tiles up, matches neither, and counts as one try in pickCount.
                s.Pick(tiles[2]);
                Assert.True(s.Tiles[tiles[0]].flipped && s.Tiles[tiles[2]].flipped);
                Assert.False(s.Tiles[tiles[0]].matched || s.Tiles[tiles[2]].matched);
                Assert.Equal(1, s.Get<int>("pickCount"));
                // On Normal, 90 updates after the miss the wrong tile is still up, and the board
                // has turned 60 degrees about Y from where it stood at the first pick.
                s.Step(90);
                Assert.True(s.Tiles[tiles[2]].flipped);
                Assert.Equal(rotation + MathHelper.ToRadians(60), s.Get<float>("rotationY"), 0.001f);
                // The miss gets up to 20 more updates to turn back, and both tiles go face down
                // together.
                s.Until(() => !s.Tiles[tiles[2]].flipped, "the miss turns back", 20);
                Assert.False(s.Tiles[tiles[0]].flipped);

                s.Pick(tiles[0]);
                s.Pick(tiles[1]);
                Assert.True(s.Tiles[tiles[0]].matched && s.Tiles[tiles[1]].matched);
                Assert.Equal(2, s.Get<int>("pickCount"));
                // 120 updates later the pair is still matched and has turned at least 180 degrees,
                // face up.
                s.Step(120);
                Assert.True(s.Tiles[tiles[0]].matched && s.Tiles[tiles[0]].flipRotation >= 180);

                float distance = s.Get<float>("cameraDistance");
                // Both triggers rest at short.MinValue, set when Play opens each pad; full left
                // trigger for two updates moves the camera farther out.
                s.Axis(Session.LeftTrigger, short.MaxValue);
                s.Step(2);
                Assert.True(s.Get<float>("cameraDistance") > distance);
            });
        }

        [Fact]
        public void Win_LastPairShowsGameOverWithTriesAndTimeThenStartGoesToOptions()
        {
            Session.Play(nameof(Win_LastPairShowsGameOverWithTriesAndTimeThenStartGoesToOptions), s =>
            {
                ToPlay(s, 0);
                s.Until(() => !s.Get<bool>("pleaseRotate"), "the first turn ends");
                // One deliberate miss first, so the tries end at 7: the miss plus six pairs.
                int[] miss = s.PairAndOther(0);
                s.Pick(miss[0]);
                s.Pick(miss[2]);
                // Easy never turns the board after a miss.
                Assert.False(s.Get<bool>("pleaseRotate"));
                // A tile already matched as an earlier tile's mate is skipped, so each of the six
                // pairs is picked once.
                for (int tile = 0; tile < 12; tile++)
                {
                    if (s.Tiles[tile].matched)
                        continue;
                    // Each pick waits until numFlipped is back at 0 after the previous pair.
                    s.Until(() => s.Get<int>("numFlipped") == 0, "picking opens");
                    int[] pair = s.PairAndOther(tile);
                    s.Pick(pair[0]);
                    s.Pick(pair[1]);
                    Assert.True(s.Tiles[tile].matched);
                }
                // Matching the last pair moves straight to game over.
                Assert.Equal(2, s.State);
                Assert.Equal(7, s.Get<int>("pickCount"));
                double time = s.Get<double>("actualTime");
                Assert.True(time > 0);
                // actualTime stops on game over, so 30 more updates leave it unchanged.
                s.Step(30);
                Assert.Equal(time, s.Get<double>("actualTime"));
                // Start from game over opens options, clears every tile's match and resets the
                // timer to 0.
                s.Tap(Session.Start);
                Assert.Equal(3, s.State);
                Assert.All(s.Tiles, t => Assert.False(t.matched));
                Assert.Equal(0, s.Get<double>("actualTime"));
            });
        }

        [Fact]
        public void Pause_StartOrBackPausesStartResumesBTitleYOptions()
        {
            Session.Play(nameof(Pause_StartOrBackPausesStartResumesBTitleYOptions), s =>
            {
                ToPlay(s, 0);
                // Start pauses play, and actualTime stops counting while paused.
                s.Tap(Session.Start);
                Assert.Equal(6, s.State);
                double time = s.Get<double>("actualTime");
                s.Step(30);
                Assert.Equal(time, s.Get<double>("actualTime"));
                s.Tap(Session.Start);
                Assert.Equal(4, s.State);
                // Back pauses too; Y from pause opens options, two Starts from there play and
                // pause again, and B from pause returns to title.
                s.Tap(Session.Back);
                Assert.Equal(6, s.State);
                s.Tap(Session.Y);
                Assert.Equal(3, s.State);
                s.Tap(Session.Start);
                s.Tap(Session.Start);
                Assert.Equal(6, s.State);
                s.Tap(Session.B);
                Assert.Equal(1, s.State);
            });
        }

        [Fact]
        public void Music_XPausesAndResumesTheMusic()
        {
            Session.Play(nameof(Music_XPausesAndResumesTheMusic), s =>
            {
                Cue music = s.Get<Cue>("musicCue");
                // X pauses the music cue, and a second X resumes it.
                s.Tap(Session.X);
                Assert.True(music.IsPaused);
                s.Tap(Session.X);
                Assert.True(music.IsPlaying && !music.IsPaused);
                Assert.Equal("Landmark", music.Name);
            });
        }

        [Fact]
        public void Exit_BackOutsidePlayEndsTheGame()
        {
            Session.Play(nameof(Exit_BackOutsidePlayEndsTheGame), s =>
            {
                // The A tap leaves loading for title; Exited is set once game.Run returns in Play.
                s.Tap(Session.A);
                Assert.Equal(1, s.State);
                s.Tap(Session.Back);
                Assert.True(s.Exited);
            });
        }

        [Fact]
        public void RandomizeArray_ReturnsEveryElementOnce()
        {
            // given keeps the first array, and the literal check shows its order unchanged, so
            // RandomizeArray leaves the passed array as it was and hands back the shuffle through
            // ref.
            string[] board = { "a", "a", "b", "b", "c", "c", "d" };
            string[] given = board;
            LandmarkGame.RandomizeArray(ref board);
            Assert.Equal(given.OrderBy(m => m), board.OrderBy(m => m));
            Assert.Equal(new[] { "a", "a", "b", "b", "c", "c", "d" }, given);

            // An empty array comes back empty, without throwing.
            string[] empty = new string[0];
            LandmarkGame.RandomizeArray(ref empty);
            Assert.Empty(empty);
        }

        [Fact]
        public void Landmark3DProcessor_TileTagHoldsTheTrianglesAndSphereThatPickingReads()
        {
            Session.Play(nameof(Landmark3DProcessor_TileTagHoldsTheTrianglesAndSphereThatPickingReads), s =>
            {
                // Reflection writes the out results back into the argument array, so down[3] holds
                // a bool after the call.
                MethodInfo rayIntersectsModel = typeof(LandmarkGame).GetMethod("RayIntersectsModel", BindingFlags.NonPublic | BindingFlags.Static);
                foreach (GameObject tile in s.Tiles)
                {
                    Dictionary<string, object> tag = (Dictionary<string, object>)tile.model.Tag;
                    Vector3[] vertices = (Vector3[])tag["Vertices"];
                    BoundingSphere sphere = (BoundingSphere)tag["BoundingSphere"];
                    // Vertices is a flat triangle list, so its length is a positive multiple of 3,
                    // and every vertex lies within the sphere, with 0.001 of slack.
                    Assert.True(vertices.Length >= 3 && vertices.Length % 3 == 0);
                    Assert.All(vertices, v => Assert.True(Vector3.Distance(v, sphere.Center) <= sphere.Radius + 0.001f));

                    // A ray straight down hits the centre of the tile's top face.
                    object[] down = { new Ray(new Vector3(0, 5, 0), Vector3.Down), tile.model, Matrix.Identity, null, null, null, null };
                    float? hit = (float?)rayIntersectsModel.Invoke(null, down);
                    Assert.True(hit > 4.5f && hit < 5, "hit " + hit);
                    Assert.True((bool)down[3]);
                    object[] beside = { new Ray(new Vector3(1, 5, 0), Vector3.Down), tile.model, Matrix.Identity, null, null, null, null };
                    Assert.Null(rayIntersectsModel.Invoke(null, beside));
                }
            });
        }

        [Fact]
        public void Purchased_ExtremeCanBeChosenAndTheBoardSpins()
        {
            Session.Play(nameof(Purchased_ExtremeCanBeChosenAndTheBoardSpins), s =>
            {
                // Clearing the private trialMode field makes Guide.IsTrialMode false, so the third
                // A tap chooses Extreme.
                typeof(Guide).GetField("trialMode", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
                ToPlay(s, 3);
                Assert.Equal(3, s.Get<Options>("options").difficulty);
                Assert.Equal(18, s.Tiles.Length);
                float rotation = s.Get<float>("rotationY");
                // Extreme turns the board without input: 120 updates add 0.9 radians to rotationY,
                // 0.0075 per update.
                s.Step(120);
                Assert.Equal(rotation + 0.45f * 2, s.Get<float>("rotationY"), 0.01f);
            });
        }
    }
}
