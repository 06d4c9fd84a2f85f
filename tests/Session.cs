using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Xunit;

namespace Landmark
{
    /// <summary>
    /// Plays one scripted LandmarkGame per test, as Program starts it, in a child process of its
    /// own (a second Game in one process crashes). Input comes from an SDL virtual game
    /// controller. The script runs on its own thread and lets the game run one update at a time.
    /// </summary>
    class Session : GameComponent
    {
        // SDL game controller buttons and axes.
        public const int A = 0, B = 1, X = 2, Y = 3, Back = 4, Start = 6, DPadUp = 11;
        public const int LeftX = 0, LeftY = 1, LeftTrigger = 4, RightTrigger = 5;

        [DllImport("libSDL2-2.0.so.0")] static extern int SDL_JoystickAttachVirtual(int type, int axes, int buttons, int hats);
        [DllImport("libSDL2-2.0.so.0")] static extern IntPtr SDL_JoystickOpen(int index);
        [DllImport("libSDL2-2.0.so.0")] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport("libSDL2-2.0.so.0")] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport("libSDL2-2.0.so.0")] static extern void SDL_JoystickUpdate();

        static bool inChild = false;

        public LandmarkGame game;
        IntPtr[] pads = new IntPtr[2];
        IntPtr pad;
        SemaphoreSlim updated = new SemaphoreSlim(0);
        SemaphoreSlim resume = new SemaphoreSlim(0);
        volatile bool scriptDone = false;
        public volatile bool Exited = false;

        Session(LandmarkGame game)
            : base(game)
        {
            this.game = game;
        }

        /// <summary>
        /// Runs the named test's script in a child process and fails with what the child printed.
        /// In the child, plays the game with the script.
        /// </summary>
        public static void Play(string test, Action<Session> script)
        {
            if (!inChild)
            {
                ProcessStartInfo info = new ProcessStartInfo("dotnet");
                info.ArgumentList.Add(typeof(Session).Assembly.Location);
                info.ArgumentList.Add(test);
                info.RedirectStandardOutput = true;
                info.RedirectStandardError = true;
                using (Process child = Process.Start(info))
                {
                    var output = child.StandardOutput.ReadToEndAsync();
                    var error = child.StandardError.ReadToEndAsync();
                    bool ended = child.WaitForExit(180000);
                    if (!ended)
                        child.Kill(true);
                    Assert.True(ended && child.ExitCode == 0, test + " failed:\n" + output.Result + error.Result);
                }
                return;
            }

            Exception failure = null;
            using (LandmarkGame game = new LandmarkGame())
            {
                Session session = new Session(game);
                game.Components.Add(session);
                for (int i = 0; i < 2; i++)
                {
                    session.pads[i] = session.pad = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0));
                    session.Axis(LeftTrigger, short.MinValue);
                    session.Axis(RightTrigger, short.MinValue);
                }
                session.UsePad(0);
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        session.updated.Wait();
                        script(session);
                    }
                    catch (Exception e)
                    {
                        failure = e;
                    }
                    session.scriptDone = true;
                    session.resume.Release();
                });
                thread.IsBackground = true;
                thread.Start();
                try
                {
                    game.Run();
                }
                finally
                {
                    session.Exited = true;
                    session.updated.Release();
                }
                thread.Join();
            }
            if (failure != null)
                ExceptionDispatchInfo.Capture(failure).Throw();
        }

        public static int Main(string[] args)
        {
            inChild = true;
            try
            {
                typeof(GameTests).GetMethod(args[0]).Invoke(new GameTests(), null);
                return 0;
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
                return 1;
            }
        }

        /// <summary>
        /// Hands control to the script once per game update.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (!scriptDone)
            {
                updated.Release();
                resume.Wait();
            }
            if (scriptDone)
                game.Exit();
        }

        /// <summary>
        /// Lets the game run the given number of updates.
        /// </summary>
        public void Step(int updates = 1)
        {
            for (int i = 0; i < updates && !Exited; i++)
            {
                resume.Release();
                updated.Wait();
            }
        }

        /// <summary>
        /// Steps until the condition holds, and fails after the given number of updates.
        /// </summary>
        public void Until(Func<bool> condition, string what, int updates = 600)
        {
            for (int i = 0; !condition(); i++)
            {
                Assert.True(i < updates && !Exited, "never: " + what);
                Step();
            }
        }

        /// <summary>
        /// Sends the input that follows from pad 0 (player one) or pad 1 (player two).
        /// </summary>
        public void UsePad(int index)
        {
            pad = pads[index];
        }

        public void Button(int button, bool down)
        {
            SDL_JoystickSetVirtualButton(pad, button, (byte)(down ? 1 : 0));
            SDL_JoystickUpdate();
        }

        public void Axis(int axis, short value)
        {
            SDL_JoystickSetVirtualAxis(pad, axis, value);
            SDL_JoystickUpdate();
        }

        /// <summary>
        /// Presses the button for two updates and releases it for two.
        /// </summary>
        public void Tap(int button)
        {
            Button(button, true);
            Step(2);
            Button(button, false);
            Step(2);
        }

        public T Get<T>(string field)
        {
            FieldInfo info = typeof(LandmarkGame).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            return (T)info.GetValue(game);
        }

        public int State
        {
            get { return Get<StateManager>("stateManager").state; }
        }

        public GameObject[] Tiles
        {
            get { return Get<GameObject[]>("gamepieces"); }
        }

        /// <summary>
        /// Where the centre of a tile's slot shows on the screen.
        /// </summary>
        public Vector2 TileOnScreen(int tile)
        {
            Vector3 point = game.GraphicsDevice.Viewport.Project(Vector3.Zero,
                Get<Matrix>("projectionMatrix"), Get<Matrix>("viewMatrix"),
                Get<Matrix[]>("modelWorldTransforms")[tile]);
            return new Vector2(point.X, point.Y);
        }

        /// <summary>
        /// Steers the cursor with the left stick onto the tile, following it while the board
        /// turns, then presses A over it.
        /// </summary>
        public void Pick(int tile)
        {
            Until(() =>
            {
                Vector2 offset = TileOnScreen(tile) - game.Position;
                bool there = offset.Length() < 6;
                if (!there)
                    offset.Normalize();
                Axis(LeftX, there ? (short)0 : (short)(offset.X * short.MaxValue));
                Axis(LeftY, there ? (short)0 : (short)(offset.Y * short.MaxValue));
                return there;
            }, "cursor over tile " + tile);
            Tap(A);
        }

        /// <summary>
        /// Two tiles that hold the same piece, and one that holds another.
        /// </summary>
        public int[] PairAndOther(int first)
        {
            GameObject[] tiles = Tiles;
            int mate = Array.FindIndex(tiles, t => t != tiles[first] && t.name == tiles[first].name);
            int other = Array.FindIndex(tiles, t => t.name != tiles[first].name);
            return new int[] { first, mate, other };
        }
    }
}
