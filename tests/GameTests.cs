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
    /// One test a job, each a scripted game with a virtual pad (see Session), then the rules that
    /// the jobs rest on.
    /// </summary>
    public class GameTests
    {
        // Title, then options on Start's release.
        static void ToOptions(Session s)
        {
            s.Tap(Session.A);
            s.Tap(Session.Start);
            Assert.Equal(3, s.State);
        }

        // Options, then play on the given difficulty.
        static void ToPlay(Session s, int difficulty)
        {
            ToOptions(s);
            for (int i = 0; i < difficulty; i++)
                s.Tap(Session.A);
            s.Tap(Session.Start);
            Assert.Equal(4, s.State);
        }

        [Fact]
        public void Start_LoadingScreenWithMusicThenTitleAfter250Updates()
        {
            Session.Play(nameof(Start_LoadingScreenWithMusicThenTitleAfter250Updates), s =>
            {
                Assert.Equal(0, s.State);
                Assert.True(s.Get<Cue>("cues").IsPlaying);
                Assert.Equal(new Point(1280, 720), s.game.GraphicsDevice.Viewport.Bounds.Size);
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
                s.Button(Session.Start, true);
                s.Step();
                Assert.Equal(1, s.State);
            });
        }
    }
}
