using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
namespace Landmark
{
    /// <summary>
    /// Runs a pair-matching game as a state machine on stateManager.state. Update and Draw both
    /// switch on it: 0 is the loading screen, 1 the title, 2 game over, 3 options, 4 play, 5 the
    /// loading image over the play text, and 6 pause.
    /// </summary>
    public class LandmarkGame : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        /// <summary>
        /// Board x positions for each tile slot, matched by index with zLine. The loop in the
        /// constructor reads only the first Models.Length (18) entries of each array.
        /// </summary>
        float[] xLine = { -1.00f, -0.33f, 0.33f, 1.00f,
                          -1.33f, -0.67f, 0.67f, 1.33f,
                          -1.00f, -0.33f, 0.33f, 1.00f,
                          -0.67f, 0.00f, 0.67f,
                          -0.67f, 0.00f, 0.67f };

        /// <summary>
        /// Board z positions for each tile slot. Rows sit 0.67 apart and alternate rows shift
        /// sideways so the hexes tessellate.
        /// </summary>
        float[] zLine = { -0.67f, -0.67f, -0.67f, -0.67f,
                           0.00f, 0.00f, 0.00f, 0.00f,
                           0.67f, 0.67f, 0.67f, 0.67f,
                           1.33f, 1.33f, 1.33f,
                          -1.33f, -1.33f, -1.33f,
                          -2.00f, -2.00f, -2.00f,
                           2.00f, 2.00f, 2.00f };
        public Vector2 Position
        {
            get { return position; }
        }
        /// <summary>
        /// Caps the back buffer at 1280x720 and keeps the display's own format. For example, a
        /// 1920x1080 mode gives 1280x720, while a 1024x768 mode gives 1024x720.
        /// </summary>
        private void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            DisplayMode mode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
            e.GraphicsDeviceInformation.PresentationParameters.BackBufferFormat = mode.Format;
            if (mode.Width > 1280)
                e.GraphicsDeviceInformation.PresentationParameters.BackBufferWidth = 1280;
            else
                e.GraphicsDeviceInformation.PresentationParameters.BackBufferWidth = mode.Width;
            if (mode.Height > 720)
                e.GraphicsDeviceInformation.PresentationParameters.BackBufferHeight = 720;
            else
                e.GraphicsDeviceInformation.PresentationParameters.BackBufferHeight = mode.Height;
            // Multi-sampling asks for the most samples the device offers (32), which fails on
            // some drivers; 4 is enough for the tile edges.
            if (e.GraphicsDeviceInformation.PresentationParameters.MultiSampleCount > 4)
                e.GraphicsDeviceInformation.PresentationParameters.MultiSampleCount = 4;
        }

        Vector2 position = new Vector2();
        const float CursorSpeed = 300;
        Options options = new Options();
        StateManager stateManager = new StateManager();

        /// <summary>
        /// Set to start a 60-update, 60-degree turn of the board after a miss, or after a match on
        /// difficulty 2; handleRotation clears it.
        /// </summary>
        bool pleaseRotate = true;
        Vector3 highlightAmount = new Vector3();
        bool highlightUp = true;

        /// <summary>
        /// Milliseconds spent in play. It is divided by 1000 only when shown.
        /// </summary>
        double actualTime = 0;
        double stateManagerCounter = 0;
        /// <summary>
        /// Number of updates the loading screen stays up before it moves to the title.
        /// </summary>
        double stateManagerMaxCount = 250;
        PlayerIndex controllingPlayer;
        /// <summary>
        /// The empty string marks a free slot; UpdatePicking fills slot 0 first and overwrites slot
        /// 1 after that.
        /// </summary>
        string[] pickedModelIDs = { "", "" };
        int matchedCount = 0;
        /// <summary>
        /// Tiles turned face up in the current attempt. New picks are refused once it reaches 2,
        /// until checkFlipped resets it.
        /// </summary>
        int numFlipped = 0;
        float rotationIncrementCount = 0;
        Vector2 screenPosition = Vector2.Zero;

        private AudioEngine soundEngine;
        private SoundBank soundBank;
        private WaveBank waveBank;
        private Cue musicCue;

        int pickCount = 0;
        double vibrateTime = 0;
        double flipTime = 0;

        GamePadState prevGamePadState;
        GamePadState gamePadState;

        //for moving the camera around with the right thumbstick
        const float CameraRotateSpeed = 0.1f;
        //for moving the camera in and out
        const float CameraZoomSpeed = 0.1f;
        const float CameraMaxDistance = 9.0f;
        const float CameraMinDistance = 3.0f;
        const float CameraDefaultArc = -65.0f;
        const float CameraDefaultRotation = 180.0f;
        const float CameraDefaultDistance = 4.5f;

        static Random rand = new Random();
        /// <summary>
        /// Every name appears twice so that each model forms exactly one pair. The first 12 entries
        /// give the 6 pairs used on difficulties 0 and 1; all 18 give 9 pairs.
        /// </summary>
        static string[] Models = {
            "Hex_Piece_A", "Hex_Piece_A",
            "Hex_Piece_B", "Hex_Piece_B",
            "Hex_Piece_C", "Hex_Piece_C",
            "Hex_Piece_D", "Hex_Piece_D",
            "Hex_Piece_E", "Hex_Piece_E",
            "Hex_Piece_F", "Hex_Piece_F",
            "Hex_Piece_G", "Hex_Piece_G",
            "Hex_Piece_H", "Hex_Piece_H",
            "Hex_Piece_Ball", "Hex_Piece_Ball"
        };

        /// <summary>
        /// This is the shuffled board. Index i here, gamepieces[i] and modelWorldTransforms[i] all
        /// describe the same tile.
        /// </summary>
        static string[] ModelFilenames;
        string pickedA = null;
        string pickedB = null;
        float rotationY = 0;
        string pickedModelID = null;

        GamePadState currentGamePadState;
        Texture2D titleScreen;
        Texture2D optionsScreen;
        Texture2D pauseScreen;
        Texture2D loadingScreen;
        Texture2D gameScreen;
        Texture2D gameOverScreen;
        Texture2D twistedLogo;
        Texture2D cursorTexture;
        Vector2 textureCenter;

        SpriteBatch spriteBatch;
        SpriteFont spriteFont;
        SpriteFont gameText;
        SpriteFont optionFont;
        SpriteFont headerFont;

        GameObject[] gamepieces;
        /// <summary>
        /// Sized for the largest board (18). Smaller boards use only the first 12 entries.
        /// </summary>
        Matrix[][] modelAbsoluteBoneTransforms = new Matrix[Models.Length][];
        Matrix[] modelWorldTransforms = new Matrix[Models.Length];
        Matrix[] modelRotationMatrix = new Matrix[Models.Length];

        Matrix viewMatrix;
        Matrix projectionMatrix;

        float cameraArc = CameraDefaultArc;
        float cameraRotation = CameraDefaultRotation;
        float cameraDistance = CameraDefaultDistance;

        string pickedModelName = null;
        List<string> insideBoundingSpheres = new List<String>();

        public LandmarkGame()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            GamerServicesComponent gamerServices = new GamerServicesComponent(this);
            Components.Add(gamerServices);
            // Indicating to prefer multi-sampling
            graphics.PreferMultiSampling = true;

            // This event handler will be called before the device is created
            graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(graphics_PreparingDeviceSettings);

            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;

            
            // Places each slot on the board. The rotation starts as identity because
            // DrawGameObject rebuilds it every frame.
            for (int i = 0; i < modelWorldTransforms.Length; i++)
            {
                modelWorldTransforms[i] = Matrix.CreateTranslation(new Vector3(xLine[i], 0, zLine[i]));
                modelRotationMatrix[i] = Matrix.CreateRotationZ(MathHelper.ToRadians(0))
                    * Matrix.CreateRotationY(MathHelper.ToRadians(0)) *
                    Matrix.CreateRotationX(MathHelper.ToRadians(0));
            }
        }
        protected override void Initialize()
        {
            // The device and viewport exist only after base.Initialize, so the cursor and
            // projection setup must follow it.
            base.Initialize();

            //we set the cursor to the middle of the screen initially
            //so the player doesn't have to go looking for it
            Viewport viewport = base.GraphicsDevice.Viewport;
            position.X = viewport.X + viewport.Width / 2;
            position.Y = viewport.Y + viewport.Height / 2;

            float AspectRatio;
            // The aspect ratio comes from the actual viewport, because the back buffer can be
            // smaller than 1280x720.
            AspectRatio = (float)graphics.GraphicsDevice.Viewport.Width / graphics.GraphicsDevice.Viewport.Height;
            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45),
                AspectRatio, 0.01f, 1000.0f);
            soundEngine = new AudioEngine(@"Content\Sounds\PlaySounds.xgs");

            soundBank = new SoundBank(soundEngine, @"Content\Sounds\SoundBank.xsb");
            waveBank = new WaveBank(soundEngine, @"Content\Sounds\WaveBank.xwb");
            // The background music cue. HandleInput asks it for its name to get a fresh cue once
            // it has stopped.
            musicCue = soundBank.GetCue("Landmark");
            musicCue.Play();

            
            

        }

        // Shuffles the array by drawing random slots that haven't been used yet
        static public void RandomizeArray(ref string[] array)
        {
            // Fills final one slot at a time by drawing random source indexes and skipping any
            // already taken. Each source element therefore lands exactly once. An empty array
            // returns empty without drawing.
            string[] final = new string[array.Length];
            bool[] used = new bool[array.Length];
            for (int i = 0, current; i < array.Length; ) //increment i in side for
            {
                current = rand.Next(0, array.Length);
                if (!used[current])
                {
                    final[i++] = array[current]; // i only gets incremented if a space is available
                    used[current] = true;
                }
            }

            // Replaces the caller's reference, so the array that was passed in is left in its old
            // order.
            array = final;
        }


        protected override void LoadContent()
        {
            
           // Resets the per-game score and pick state. This method also serves as "start a new
           // board", not only as the first content load.
           actualTime = 0;
           matchedCount = 0;
           cursorTexture = Content.Load<Texture2D>(@"cursor");
           textureCenter = new Vector2(cursorTexture.Width / 2, cursorTexture.Height / 2);

            
            // LoadContent runs on every update on the options screen, so the sprite batch is made
            // only once.
            if (spriteBatch == null)
                spriteBatch = new SpriteBatch(GraphicsDevice);
            
            pickedA = null;
            pickedB = null;
            pickCount = 0;
            vibrateTime = 0;
            flipTime = 0;
            base.LoadContent();
            // Difficulties 0 and 1 get 12 tiles and 6 pairs; 2 and 3 get 18 tiles and 9 pairs.
            // This must agree with the tile count in Draw and the win check in checkPicked.
            if (options.difficulty == 0 || options.difficulty == 1 )
            {
                ModelFilenames = new string[12];
                gamepieces = new GameObject[12];
                for (int i = 0; i < 12; i++)
                {
                    // Copies only the first 12 names so the shuffle below cannot change the static
                    // Models table.
                    ModelFilenames[i] = Models[i];
                    
                }

            }
            else
            {
                ModelFilenames = new string[Models.Length];
                gamepieces = new GameObject[Models.Length];
                // ModelFilenames points at Models itself here. RandomizeArray swaps in a new array
                // and leaves Models unchanged.
                ModelFilenames = Models;
            }
            
            
           // Shuffled before loading, so each slot index gets a random model.
           RandomizeArray(ref ModelFilenames);
           for (int i = 0; i < ModelFilenames.Length; i++)
           {
               gamepieces[i] = new GameObject();
               gamepieces[i].model = Content.Load<Model>(ModelFilenames[i]);
               gamepieces[i].name = ModelFilenames[i];
               // Bone transforms are stored by slot index, matching the shuffled order.
               modelAbsoluteBoneTransforms[i] =
                        new Matrix[gamepieces[i].model.Bones.Count];
               gamepieces[i].model.CopyAbsoluteBoneTransformsTo(modelAbsoluteBoneTransforms[i]);
           }
            
         
            spriteFont = Content.Load<SpriteFont>("Arial 14");
            headerFont = Content.Load<SpriteFont>("ComicSan36");
            
            twistedLogo = Content.Load<Texture2D>("MelsaTro");

            // Viewports narrower than 1280 get the low-resolution screens and smaller fonts.
            if (graphics.GraphicsDevice.Viewport.Width < 1280)
            {
                titleScreen = Content.Load<Texture2D>(@"Textures/title_low");
                optionsScreen = Content.Load<Texture2D>(@"Textures/options_low");
               pauseScreen = Content.Load<Texture2D>(@"Textures/pause_low");
               gameScreen = Content.Load<Texture2D>(@"Textures/background_low");
               loadingScreen = Content.Load<Texture2D>(@"Textures/MelsaTro_Splash_low");
               gameOverScreen = Content.Load<Texture2D>(@"Textures/gameover_low");
               optionFont = Content.Load<SpriteFont>("ComicSan16");
               gameText = Content.Load<SpriteFont>("gameText14");
            }
            else
            {
                optionFont = Content.Load<SpriteFont>("ComicSan24");
                gameText = Content.Load<SpriteFont>("gameText");
                titleScreen = Content.Load<Texture2D>(@"Textures/title");
                optionsScreen = Content.Load<Texture2D>(@"Textures/options");
                pauseScreen = Content.Load<Texture2D>(@"Textures/pause");
                gameScreen = Content.Load<Texture2D>(@"Textures/background");
                loadingScreen = Content.Load<Texture2D>(@"Textures/MelsaTro_Splash");
                gameOverScreen = Content.Load<Texture2D>(@"Textures/gameover");
            }
            

        }

        void getInputStates()
        {
            // Keeps last update's state so that press and release edges can be detected.
            prevGamePadState = gamePadState;
            gamePadState = GamePad.GetState(controllingPlayer);
        }


        private void checkVibration()
        {
            vibrateTime++;

            // Rumble started by a match stops 50 updates after vibrateTime was reset to 0.
            if (vibrateTime > 50)
            {
                GamePad.SetVibration(controllingPlayer, 0, 0);
            }
        }

        private void checkFlipped()
        {
            flipTime++;
            // A mismatched pair stays face up for 100 updates. Then every tile is turned back down
            // and picking opens again.
            if (flipTime > 100)
            {
             
                for (int i = 0; i < gamepieces.Length; i++)
                {
                    gamepieces[i].flipped = false;
                    numFlipped = 0;
                }

            }
        }

        private void handleRotation(GameTime gameTime)
        {
            // Difficulty 3 spins the board continuously at 0.45 radians per second. The other
            // levels turn it only in steps started by pleaseRotate.
            if (options.autoRotate == true)
            {
                //spin model
                rotationY += 
                 .45f * (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            else if (pleaseRotate == true)
            {
                //turn one degree per update until 60 degrees are reached
                rotationIncrementCount++;
                rotationY += MathHelper.ToRadians(1);
                // After 60 one-degree steps the board has turned 60 degrees, and the turn stops.
                if (rotationIncrementCount == 60)
                {
                    //reset
                    pleaseRotate = false;
                    rotationIncrementCount = 0;

                }
            }
        }

        private void adjustHighlights()
        {
            if (highlightUp == true)
            {
                // Pulses the red ambient channel. It climbs 15 per update to 150 in 10 steps, then
                // falls 5 per update to 0 in 30 steps. The exact equality tests work only because
                // these steps land on 150 and 0.
                highlightAmount.X = highlightAmount.X + 15;
                if (highlightAmount.X == 150)
                {
                    highlightUp = false;
                }
            }
            else
            {
                highlightAmount.X = highlightAmount.X - 5;
                if (highlightAmount.X == 0)
                {
                    highlightUp = true;
                }
            }
        }
        protected override void Update(GameTime gameTime)
        {
            soundEngine.Update();
            //fetch gamepad states
            getInputStates();
            // Input is handled before the per-state work, so a state change made here takes effect
            // in this same update.
            HandleInput(gameTime);

            stateManagerCheck();

            switch (stateManager.state)
            {
                // Whichever pad presses Start on the title screen becomes the controlling pad. All
                // later input and rumble use that pad.
                case 1:
                    //check to see if somebody has pressed start button on a 360 controller
                    for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; ++i)
                    {

                        GamePadState playerGamePadState = GamePad.GetState(i);
                        //if we have found someone whose Start button is pressed, that's who we're looking for
                        if (playerGamePadState.Buttons.Start == ButtonState.Pressed)
                        {
                            controllingPlayer = i;
                            break;
                        }
                    }
                    //go to the game if the player hits the start button
                    if (gamePadState.Buttons.Start == ButtonState.Released)
                    {
                        // Acts on the release of Start, after the press has been seen.
                        if (prevGamePadState.Buttons.Start == ButtonState.Pressed)
                        {
                            
                            stateManager.state = 4;
                        }
                    }
                    break;
                case 2:
                    //call the vibration check here so it only gets called once!
                    checkVibration();
                    break;
                case 3:
                    //check to see if autorotate option is on or not
                    if (options.difficulty == 3)
                        options.autoRotate = true;
                    else options.autoRotate = false;
                    break;
                case 4:
                    // Play time accumulates only in state 4, so pause and the other screens do not
                    // count.
                    actualTime += gameTime.ElapsedGameTime.TotalMilliseconds;
                    cursorUpdate(gameTime);
                    //call the adjustHighlights method
                    adjustHighlights();
                    UpdateCamera(gameTime);
                    handleRotation(gameTime);
                    checkVibration();
                    //make sure we can't accumulate points with spamming the match button
                    checkFlipped();
                    UpdatePicking();
                    checkPicked();
                    break;

                case 0:
                    break;
                case 5:
                    break;
                case 6:
                    break;
            }
            base.Update(gameTime);
        }


        //leaves the loading screen for the title screen after a number of updates
        public void stateManagerCheck()
        {

            // Counts every update in every state. It resets only when it passes the limit.
            stateManagerCounter++;

            if (stateManagerCounter > stateManagerMaxCount)
            {
                stateManagerCounter = 0;
                switch (stateManager.state)
                {
                    // The loading screen is the only state that advances on the timer.
                    case (0):
                        stateManager.state = 1;
                        break;
                }

                
               
            }
        }
        public Ray CalculateCursorRay(Matrix projectionMatrix, Matrix viewMatrix)
        {
            // Screen depth 0 lies on the near plane and depth 1 on the far plane. Unprojecting
            // both gives a ray through the cursor into the scene.
            Vector3 nearsource = new Vector3(Position, 0f);
            Vector3 farsource = new Vector3(Position, 1f);

            Vector3 nearPoint, farPoint, direction;


            
            nearPoint = GraphicsDevice.Viewport.Unproject(nearsource,
                projectionMatrix, viewMatrix, Matrix.Identity);
            farPoint = GraphicsDevice.Viewport.Unproject(farsource,
                projectionMatrix, viewMatrix, Matrix.Identity);

            // direction is the normalized vector between the two
            direction = farPoint - nearPoint;
            direction.Normalize();

             return new Ray(nearPoint, direction);
        }
        /// <summary>
        /// Moves the cursor with the left thumbstick or the d-pad.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected void cursorUpdate(GameTime gameTime)
        {
            // Reads the pad directly rather than from the cached states, so the cursor uses this
            // update's stick.
            if (gameTime == null)
                throw new ArgumentNullException("gameTime");
                GamePadState gamePad = GamePad.GetState(controllingPlayer);
                Vector2 thumbstick = gamePad.ThumbSticks.Left;

                //invert thumbsticks for a more intuitive movement
                thumbstick.Y = thumbstick.Y * -1;

                //add dpad support for thumbstick-like movement
                if (gamePad.DPad.Up == ButtonState.Pressed)
                    thumbstick.Y = -1;
                if (gamePad.DPad.Down == ButtonState.Pressed)
                    thumbstick.Y = 1;
                if (gamePad.DPad.Left == ButtonState.Pressed)
                    thumbstick.X = -1;
                if (gamePad.DPad.Right == ButtonState.Pressed)
                    thumbstick.X = 1;

                // Normalizing keeps diagonal and d-pad movement at CursorSpeed. The zero check
                // avoids normalizing a zero vector.
                if (thumbstick != Vector2.Zero)
                    thumbstick.Normalize();


                // Update the cursor position
                position += thumbstick * CursorSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;

                //clamping the cursor
                Viewport viewport = base.GraphicsDevice.Viewport;
                // Keeps the cursor inside the viewport.
                position.X = MathHelper.Clamp(position.X, viewport.X, viewport.X + viewport.Width);
                position.Y = MathHelper.Clamp(position.Y, viewport.Y, viewport.Y + viewport.Height);


           
        }

        


        /// <summary>
        /// Finds the nearest tile under the cursor and handles a fresh press of A on it.
        /// </summary>
        private void UpdatePicking()
        {
            Ray cursorRay = CalculateCursorRay(projectionMatrix, viewMatrix);

            insideBoundingSpheres.Clear();

            // Keep track of the closest object we have seen so far, so we can
            // choose the closest one if there are several models under the cursor.
            pickedModelName = null;
            pickedModelID = null;
            // Starts at MaxValue so the first hit always counts as closest.
            float closestIntersection = float.MaxValue;
            int closest = -1;

            // Check the cursor ray against each object.
            for (int i = 0; i < gamepieces.Length; i++)
            {
                bool insideBoundingSphere;
                Vector3 vertex1, vertex2, vertex3;

                // Perform the ray to model intersection test.
                float? intersection = RayIntersectsModel(cursorRay, gamepieces[i].model,
                                                         modelWorldTransforms[i],
                                                         out insideBoundingSphere,
                                                         out vertex1,
                                                         out vertex2,
                                                         out vertex3);

                // Record objects when the cursor ray passes through their bounding sphere,
                // even if it doesn't actually hit the detailed triangles.
                if (insideBoundingSphere)
                {
                    insideBoundingSpheres.Add(ModelFilenames[i]);
                }

                // Do we have a per-triangle intersection with this model?
                if (intersection != null)
                {
                    // If so, is it closer than any other model we might have
                    // previously intersected?
                    if ((intersection < closestIntersection) && (intersection != null))
                    {
                        // Store information about this model.
                        closestIntersection = intersection.Value;
                        pickedModelName = ModelFilenames[i];
                        closest = i;
                        pickedModelID = i.ToString();
                        if (pickedModelIDs[0] == "")
                        {
                            pickedModelIDs[0] = pickedModelID;
                        }
                        else
                        {
                            pickedModelIDs[1] = pickedModelID;
                        }
                    }
                }
            }
            // A new press of A picks the nearest tile only if it is not already picked, matched or
            // face up, and fewer than 2 tiles are face up. The "pick" sound plays on every new
            // press over a tile.
            if (closest >= 0 && currentGamePadState.Buttons.A == ButtonState.Pressed)
            {
                if (prevGamePadState.Buttons.A == ButtonState.Released)
                {
                    soundBank.PlayCue("pick");
                    if (gamepieces[closest].picked == false && gamepieces[closest].matched == false && gamepieces[closest].flipped == false && numFlipped < 2)
                    {
                        gamepieces[closest].picked = true;
                        numFlipped++;
                    }

                }

            }
        }

        /// <summary>
        /// Returns the distance to the nearest triangle the ray hits, or null if none.
        /// insideBoundingSphere reports the coarse sphere test separately.
        /// </summary>
        private static float? RayIntersectsModel(Ray ray, Model model,
                                                 Matrix modelTransform,
                                                 out bool insideBoundingSphere,
                                                 out Vector3 vertex1,
                                                 out Vector3 vertex2,
                                                 out Vector3 vertex3)
        {
            vertex1 = vertex2 = vertex3 = Vector3.Zero;

            // The input ray is in world space, but our model data is stored in object
            // space. We would normally have to transform all the model data by the
            // modelTransform matrix, but it is more efficient to do the intersection
            // test in object space. We therefore need to transform the ray into the
            // same coordinate system as the model data. The modelTransform matrix
            // describes how to convert from object space to world space, so by inverting
            // it, we get a matrix that does the opposite, converting world space back
            // to the object space used by the model data.
            Matrix inverseTransform = Matrix.Invert(modelTransform);

            // TransformNormal leaves out translation, so only the ray origin is shifted. The
            // direction is not renormalized, so the distance is in object-space units; with the
            // translation-only world transforms used here, that equals world distance.
            ray.Position = Vector3.Transform(ray.Position, inverseTransform);
            ray.Direction = Vector3.TransformNormal(ray.Direction, inverseTransform);

            // For efficiency, the Landmark3DProcessor stores the vertex and index
            // data in the Model.Tag property. We start by fetching those values.
            Dictionary<string, object> tag = (Dictionary<string, object>)model.Tag;

            // The vertex list and bounding sphere come from Model.Tag, which the content processor
            // must fill in.
            if (tag == null)
            {
                throw new InvalidOperationException(
                    "Model.Tag is not set correctly. Make sure your model " +
                    "was built using the custom Landmark3DProcessor.");
            }

            // The sphere is in object space and the ray has already been moved into object space,
            // so the two can be compared directly.
            BoundingSphere sphere = (BoundingSphere)tag["BoundingSphere"];

            // Perform a ray to sphere intersection test using the original
            // non-transformed ray and this object space bounding sphere.
            float? intersection = sphere.Intersects(ray);

            if (intersection == null)
            {
                insideBoundingSphere = false;
                return null;
            }
            else
            {
                // Firstly, there was an intersection with the bounding sphere, so we
                // know this ray is at the very least close enough to be worth checking
                // against the individual triangles of the model.
                insideBoundingSphere = true;

                // Look up our custom collision data from the Tag property.
                Vector3[] vertices = (Vector3[])tag["Vertices"];

                // Keep track of the closest triangle we found so far,
                // so we can always return the closest one.
                float? closestIntersection = null;

                // Loop over the vertex data, 3 vertices (1 triangle) at a time.
                for (int v = 0; v < vertices.Length; v += 3)
                {
                    // Perform a ray to triangle intersection test.
                    float? thisIntersection;

                    // Vertices form a flat triangle list, so the array length must be a multiple
                    // of 3.
                    RayIntersectsTriangle(ref ray, ref vertices[v],
                                          ref vertices[v + 1], ref vertices[v + 2],
                                          out thisIntersection);

                    // Does the ray intersect this triangle?
                    if (thisIntersection != null)
                    {
                        // If so, is it closer than any other previous triangle?
                        if ((closestIntersection == null) ||
                            (thisIntersection < closestIntersection))
                        {
                            // Store the distance to this triangle.
                            closestIntersection = thisIntersection;

                            // Transform the three vertex positions into world space,
                            // and store them into the output vertex parameters.
                            Vector3.Transform(ref vertices[v], ref modelTransform, out vertex1);
                            // The output vertices are moved back into world space for the caller.
                            Vector3.Transform(ref vertices[v + 1], ref modelTransform, out vertex2);
                            Vector3.Transform(ref vertices[v + 2], ref modelTransform, out vertex3);
                        }
                    }
                }

                return closestIntersection;
            }
        }

        //http://en.wikipedia.org/wiki/Moller%E2%80%93Trumbore_intersection_algorithm
        private static void RayIntersectsTriangle(ref Ray ray,
                                                  ref Vector3 vertex1,
                                                  ref Vector3 vertex2,
                                                  ref Vector3 vertex3,
                                                  out float? result)
        {
            Vector3 edge1;
            // Builds two triangle edges from vertex1.
            Vector3.Subtract(ref vertex2, ref vertex1, out edge1);
            Vector3 edge2;
            Vector3.Subtract(ref vertex3, ref vertex1, out edge2);

            Vector3 directionCrossEdge2;
            Vector3.Cross(ref ray.Direction, ref edge2, out directionCrossEdge2);

            float determinant;
            // A determinant near zero means the ray runs parallel to the triangle's plane, so
            // there is no single hit.
            Vector3.Dot(ref edge1, ref directionCrossEdge2, out determinant);

            if (determinant > -float.Epsilon && determinant < float.Epsilon)
            {
                result = null;
                return;
            }

            // Computing the reciprocal once turns the three divisions below into multiplications.
            float inverseDeterminant = 1.0f / determinant;

            Vector3 distanceVector;
            Vector3.Subtract(ref ray.Position, ref vertex1, out distanceVector);

            float triangleU;
            Vector3.Dot(ref distanceVector, ref directionCrossEdge2, out triangleU);
            triangleU *= inverseDeterminant;

            // U is the first barycentric coordinate. Outside 0 to 1, the hit point lies off the
            // triangle.
            if (triangleU < 0 || triangleU > 1)
            {
                result = null;
                return;
            }

            Vector3 distanceCrossEdge1;
            Vector3.Cross(ref distanceVector, ref edge1, out distanceCrossEdge1);

            float triangleV;
            Vector3.Dot(ref ray.Direction, ref distanceCrossEdge1, out triangleV);
            triangleV *= inverseDeterminant;

            // V must be non-negative and U + V must not exceed 1 for the point to lie inside the
            // triangle.
            if (triangleV < 0 || triangleU + triangleV > 1)
            {
                result = null;
                return;
            }

            float rayDistance;
            Vector3.Dot(ref edge2, ref distanceCrossEdge1, out rayDistance);
            rayDistance *= inverseDeterminant;

            // A negative distance means the triangle is behind the ray origin.
            if (rayDistance < 0)
            {
                result = null;
                return;
            }

            result = rayDistance;
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            int gameObjectCount = 0;
            GraphicsDevice device = graphics.GraphicsDevice;
            device.Clear(Color.CornflowerBlue);
            // SpriteBatch leaves depth testing off; play turns it back on before the 3D models.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            switch (stateManager.state)
            {
                //the loading screen
                case (0):
                    spriteBatch.Draw(loadingScreen, screenPosition, Color.White);
                    // Each state ends the batch before any helper starts its own batch.
                    spriteBatch.End();
                    break;

                //title screen
                case (1):
                    spriteBatch.Draw(titleScreen, screenPosition, Color.White);
                    spriteBatch.End();
                    break;

                //game over screen
                case (2):
                    spriteBatch.Draw(gameOverScreen, screenPosition, Color.White);
                    spriteBatch.End();
                    DrawGameOverText();
                    break;

                //options screen
                case (3):
                    spriteBatch.Draw(optionsScreen, screenPosition, Color.White);
                    spriteBatch.End();
                    DrawOptionsText();
                    break;
                //draw game

                case (4):
                    //draw map first
                    spriteBatch.Draw(gameScreen, screenPosition, Color.White);
                    // The sprite batch must be ended before the 3D models are drawn.
                    spriteBatch.End();
                    device.DepthStencilState = DepthStencilState.Default;
                    // Uses the same 12 or 18 split as LoadContent, so the loop stays within
                    // gamepieces.
                    if (options.difficulty == 0 || options.difficulty == 1)
                    {
                        gameObjectCount = 12;
                    }
                    else
                        gameObjectCount = Models.Length;
                    for (int i = 0; i < gameObjectCount; i++)
                    {
                        DrawGameObject(gamepieces[i], modelWorldTransforms[i], modelAbsoluteBoneTransforms[i], i);
                    }
                    //re-enable spriteBatch for the cursor texture

                    spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
                    // Drawn after the tiles so the cursor stays on top, centred on Position.
                    spriteBatch.Draw(cursorTexture, Position, null, Color.White,
                                          0.0f, textureCenter, 1.0f, SpriteEffects.None, 0.0f);
                    spriteBatch.End();
                    DrawGamePlayText();
                    break;
                case (5):
                    spriteBatch.Draw(loadingScreen, screenPosition, Color.White);
                    spriteBatch.End();
                    DrawGamePlayText();
                    break;
                case (6):
                    spriteBatch.Draw(pauseScreen, screenPosition, Color.White);
                    spriteBatch.End();
                    DrawGamePlayText();
                    break;
            }


            base.Draw(gameTime);
        }

        private void DrawOptionsText()
        {
            
            
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            string difficultyText;
            string difficultyDescriptionText;
            switch (options.difficulty)
            {
                case 0:
                    difficultyText = "Easy";
                    difficultyDescriptionText = "6 Pairs\nNever rotates";
                    break;
                case 1:
                    difficultyText = "Normal";
                    difficultyDescriptionText = "6 Pairs\nRotates when wrong";
                    break;
                case 2:
                    difficultyText = "Hard";
                    difficultyDescriptionText = "9 Pairs\nAlways rotates";
                    break;
                case 3:
                    difficultyText = "Extreme";
                    difficultyDescriptionText = "9 Pairs\nContinuously rotates";
                    break;
                default:
                    difficultyText = "Normal";
                    difficultyDescriptionText = "6 Pairs\nRotate when wrong";
                    break;
            }
            string endText = "Difficulty: " + difficultyText;
            Vector2 position1 = new Vector2(GraphicsDevice.Viewport.Width / 2, GraphicsDevice.Viewport.Height * .2f);
            Vector2 position2 = new Vector2(GraphicsDevice.Viewport.Width / 2, GraphicsDevice.Viewport.Height * .32f);
            Vector2 position3 = new Vector2(GraphicsDevice.Viewport.Width / 2, GraphicsDevice.Viewport.Height * .44f);
            // Trial mode adds the purchase prompt under the difficulty description.
            if (Guide.IsTrialMode)
            {
                difficultyDescriptionText += "\nPurchase to unlock Extreme Mode\n(Continuous Rotation)\nOnly 200 MS Points!!!";
            }
            spriteBatch.DrawString(optionFont, endText, position2, Color.DarkGreen);
            spriteBatch.DrawString(gameText, "Description: " + difficultyDescriptionText, position3, Color.Black);
            spriteBatch.End();
        }

        /// <summary>
        /// Shows the number of tries and the play time in seconds, for example 73500 ms as 73.5.
        /// </summary>
        private void DrawGameOverText()
        {
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            string endText;
            endText = "It only took you " +
                pickCount + " tries\n" +
                "Game Time: " + Math.Round(actualTime) / 1000 + " seconds" +
                "\nPlay again to improve your time!\n\n";
            if (Guide.IsTrialMode)
            {
                endText += "Please support our game\nUnlock the Extreme Mode\n\n\n" + 
                    "It's only 200 MS Points!!!";
            }
            
            Vector2 position = new Vector2(GraphicsDevice.Viewport.Width * .33f, GraphicsDevice.Viewport.Height * .4f);
            spriteBatch.DrawString(gameText, endText, position, Color.White);
            spriteBatch.End();
        }

        private void DrawGamePlayText()
        {
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            string gamePlayText;
            gamePlayText = "# of Tries: " +
                pickCount + "\n" +
                "Time: " + Math.Round(actualTime) / 1000 + "\"";
            
            Vector2 position = new Vector2(50, 50);
            spriteBatch.DrawString(gameText, gamePlayText, position, Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// Draws the specified game piece with the current view and projection matrices.
        /// </summary>
        private void DrawGameObject(GameObject gameobject, Matrix worldTransform,
                                  Matrix[] absoluteBoneTransforms, int pmID)
        {
            // For every mesh in the model
            foreach (ModelMesh mesh in gameobject.model.Meshes)
            {

                // For every effect assigned to the mesh
                foreach (BasicEffect effect in mesh.Effects)
                {
                    //flipped check
                    if ((gameobject.matched == false) && (gameobject.flipped == false) && (gameobject.picked == false) )
                    {
                        // Unturned tiles ease back toward face down, and picked, face-up or
                        // matched tiles turn toward 180 degrees, 2 degrees at a time. The step
                        // runs once per effect per mesh, so a model with several effects turns
                        // faster.
                        if (gameobject.flipRotation > 0)
                        {
                            gameobject.flipRotation -= 2;
                        }
                        
                    }
                    else
                    {
                        if (gameobject.flipRotation < 180)
                        {
                            gameobject.flipRotation += 2;
                        }
                        
                    }
                    
                    // The flip is about Z and the board spin is about Y, on top of the fixed
                    // 180-degree default rotation.
                    modelRotationMatrix[mesh.ParentBone.Index] = 
                        Matrix.CreateRotationZ(MathHelper.ToRadians(gameobject.flipRotation))
                        * Matrix.CreateRotationY(rotationY + 
                        MathHelper.ToRadians(CameraDefaultRotation)) *
                    Matrix.CreateRotationX(MathHelper.ToRadians(0));

                    // Turn on the default lighting from the BasicEffect class.
                    effect.EnableDefaultLighting();
                    effect.PreferPerPixelLighting = true;

                    effect.LightingEnabled = true;


                    // Face-up, unmatched tiles pulse with highlightAmount, read as a colour level out
                    // of 255, while it rises and show gray while it falls.
                    if (gameobject.flipped == true)
                    {
                        if (highlightUp == true)
                        {
                            effect.AmbientLightColor = highlightAmount / 255;
                        }
                        else
                        {
                            effect.AmbientLightColor = Color.Gray.ToVector3();
                        }
                    }
    
                    // Matched tiles stay gray, and this overrides the face-up highlight.
                    if (gameobject.matched == true)
                    {
                        effect.AmbientLightColor = Color.Gray.ToVector3();
                    }

                    effect.View = viewMatrix;
                    effect.Projection = projectionMatrix;
                    // Set the World matrix to the appropriate object matrix from
                    // the gameObjects array.
                    effect.World = absoluteBoneTransforms[mesh.ParentBone.Index] *
                                    modelRotationMatrix[mesh.ParentBone.Index] *
                                    worldTransform;

                }
                // Draw the geometry
                mesh.Draw();
            }

        }
        private void HandleInput(GameTime gameTime)
        {
            // This state, together with prevGamePadState, drives the edge checks for Back, X and
            // picking.
            currentGamePadState = GamePad.GetState(controllingPlayer);

            // The back button pauses during game play and exits the game elsewhere.
            if (currentGamePadState.Buttons.Back == ButtonState.Pressed)
            {
                // Back pauses only during play. In every other state it exits.
                if (prevGamePadState.Buttons.Back == ButtonState.Released)
                {
                    if (stateManager.state == 4)
                    {
                        stateManager.state = 6;
                    }
                    else
                    {
                        this.Exit();
                    }

                }
            }
            if (currentGamePadState.Buttons.X == ButtonState.Pressed)
            {
                if (prevGamePadState.Buttons.X == ButtonState.Released)
                {
                    // X toggles the music. If the cue has finished, a new cue with the same name
                    // is fetched, since a stopped cue cannot be played again.
                    if (musicCue.IsPaused)
                    {
                        musicCue.Resume();

                    }
                    else if (musicCue.IsPlaying)
                    {
                        musicCue.Pause();

                    }
                    else
                    {
                        musicCue = soundBank.GetCue(musicCue.Name);
                        musicCue.Play();
                    }
                }
            }

            switch (stateManager.state)
            {

                //loading screen
                case (0):
                    // A or Start skips the loading timer.
                    if ((gamePadState.Buttons.A == ButtonState.Pressed) ||
                        (gamePadState.Buttons.Start == ButtonState.Pressed))
                    {
                        stateManager.state = 1;
                    }
                    break;

                case (1):
                    if (gamePadState.Buttons.Start == ButtonState.Released)
                    {
                        if (prevGamePadState.Buttons.Start == ButtonState.Pressed)
                        {
                            stateManager.state = 3;
                        }
                    }
                    break;

                case (2):
                    //press start to go to "options" screen in game over state
                    if (gamePadState.Buttons.Start == ButtonState.Pressed)
                    {
                        if (prevGamePadState.Buttons.Start == ButtonState.Released)
                        {
                            stateManager.state = 3;
                        }
                    }
                    if (gamePadState.Buttons.Back == ButtonState.Pressed)
                    {
                        if (prevGamePadState.Buttons.Back == ButtonState.Released)
                        {
                            this.Exit();
                        }
                    }
                    break;
                //options screen
                case (3):

                    // Rebuilds and reshuffles the board on every update spent on the options
                    // screen, so play always starts on a fresh board sized for the chosen
                    // difficulty.
                    LoadContent();
                    if (gamePadState.Buttons.A == ButtonState.Released)
                    {
                        if (prevGamePadState.Buttons.A == ButtonState.Pressed)
                        {
                            // A cycles through difficulties 0 to 3. Trial mode wraps from 2 back
                            // to 0, so Extreme (3) cannot be chosen.
                            options.difficulty++;
                            if ((Guide.IsTrialMode) && (options.difficulty == 3))
                                options.difficulty = 0;
                            if (options.difficulty == 4)   
                            options.difficulty = 0;
                        }

                    }
                    if (gamePadState.Buttons.Start == ButtonState.Pressed)
                    {
                        if (prevGamePadState.Buttons.Start == ButtonState.Released)
                        {
                            stateManager.state = 4;
                        }
                    }
                    //return to starting screen if b is pressed in options mode
                    if (gamePadState.Buttons.B == ButtonState.Pressed)
                    {
                        if (prevGamePadState.Buttons.B == ButtonState.Released)
                        {
                            stateManager.state = 1;
                        }
                    }
                    break;
                //game play screen
                case (4):
                    //use new pause screen in lieu of full on exit
                    if (gamePadState.Buttons.Start == ButtonState.Pressed)
                    {
                        if (prevGamePadState.Buttons.Start == ButtonState.Released)
                        {
                            stateManager.state = 6;
                        }
                    }
                    break;

                case (5):
                    break;
                    
                //pause screen
                case (6):
                    if (gamePadState.Buttons.Start == ButtonState.Pressed)
                    {
                        if (prevGamePadState.Buttons.Start == ButtonState.Released)
                        {

                            stateManager.state = 4;
                        }
                    }



                    if (gamePadState.Buttons.B == ButtonState.Pressed)
                    {
                        if (prevGamePadState.Buttons.B == ButtonState.Released)
                        {
                            stateManager.state = 1;
                        }
                    }
                    //go to the options screen
                    if (gamePadState.Buttons.Y == ButtonState.Pressed)
                    {
                        if (prevGamePadState.Buttons.Y == ButtonState.Released)
                        {
                            stateManager.state = 3;
                        }
                    }
                    break;
                    
                   
            }
        }
        /// <summary>
        /// Takes the first two picked tiles, in index order, as A and B, then judges them once both
        /// are set.
        /// </summary>
        private void checkPicked()
        {
            
            for (int i = 0; i < gamepieces.Length; i++)
            {
                
                if (gamepieces[i].picked == true)
                {
                    //the pickedA, pickedB stuff we're going to use to find matches
                    if (pickedA == null)
                    {
                        pickedA = i.ToString();
                    }
                    // Guards against using the same tile for both A and B in a single pass.
                    if ((pickedA != null) && (pickedB == null) && (pickedA != i.ToString()))
                    {
                        pickedB = i.ToString();
                    }
                }
            }
            //when user qualifies to pick two objects for comparison
            if ((pickedA != null) && (pickedB != null))
            {
                // Each judged pair counts as one try, whether or not it matches.
                pickCount++;
                //if they're matching
                if (gamepieces[Int16.Parse(pickedA)].name ==
                    gamepieces[Int16.Parse(pickedB)].name)
                {

                    gamepieces[Int16.Parse(pickedA)].matched = true;
                    gamepieces[Int16.Parse(pickedB)].matched = true;

                    //picked becomes false after success!
                    gamepieces[Int16.Parse(pickedA)].picked = false;
                    gamepieces[Int16.Parse(pickedB)].picked = false;

                    pickedA = null;
                    pickedB = null;
                    // Resetting vibrateTime gives the match rumble 50 updates before
                    // checkVibration stops it.
                    vibrateTime = 0;
                    matchedCount++;
                    GamePad.SetVibration(controllingPlayer, .5f, .5f);
                    soundBank.PlayCue("match");


                    //go to the game over screen  if all pairs are matched
                    if ((options.difficulty < 2 && matchedCount == 6) ||
                    (options.difficulty > 1 && matchedCount == 9))
                    {
                        stateManager.state = 2;
                    }
                    if (options.difficulty == 2)
                    {
                        pleaseRotate = true;
                   
                    }

                }
                else //they weren't matching
                {
                        gamepieces[Int16.Parse(pickedA)].flipped = true;
                        gamepieces[Int16.Parse(pickedB)].flipped = true;

                    // Restarts the 100-update window before checkFlipped turns the pair back down.
                    flipTime = 0;

                        gamepieces[Int16.Parse(pickedA)].picked = false;
                        gamepieces[Int16.Parse(pickedB)].picked = false;

                    pickedA = null;
                    pickedB = null;

                    // Easy (0) never rotates after a miss; every other level starts a 60-degree
                    // turn.
                    if (options.difficulty != 0)
                    {
                        pleaseRotate = true;
                    }
                    soundBank.PlayCue("no_match");

                }
            }

        }
        private void UpdateCamera(GameTime gameTime)
        {
            // The speeds are scaled by elapsed milliseconds, so movement does not depend on frame
            // rate.
            float timeDifference = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            cameraArc += currentGamePadState.ThumbSticks.Right.Y * timeDifference *
                         CameraRotateSpeed;
            
                cameraRotation += 0.2f * timeDifference * CameraRotateSpeed;
            
            cameraDistance += currentGamePadState.Triggers.Left *
                              timeDifference * CameraZoomSpeed;
            cameraDistance -= currentGamePadState.Triggers.Right *
            timeDifference * CameraZoomSpeed;

            // Keeps the zoom between 3 and 9 units from the board.
            cameraDistance =
                MathHelper.Clamp(cameraDistance, CameraMinDistance, CameraMaxDistance);

            Matrix cameraPosition = Matrix.CreateLookAt(
                new Vector3(0, 0, -cameraDistance), Vector3.Zero, Vector3.Up);
            //if player selected autorotate mode
            //spin camera around default rotation
            if (options.autoRotate == true)
            {
                // The view turns opposite to the tiles' own Y spin and tilts by the fixed default
                // arc.
                viewMatrix = Matrix.CreateRotationY(-rotationY) * Matrix.CreateRotationX(MathHelper.ToRadians(CameraDefaultArc))
                     * cameraPosition; 
            }
            else
            {
                viewMatrix = Matrix.CreateRotationY(-rotationY) * Matrix.CreateRotationX(MathHelper.ToRadians(cameraArc))
                    * cameraPosition;
            }
        }
    }
}
