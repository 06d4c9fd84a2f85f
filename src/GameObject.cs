using Microsoft.Xna.Framework.Graphics;

namespace Landmark
{
    /// <summary>
    /// One tile on the board: its model, its pair name, and how far it has turned face up.
    /// </summary>
    class GameObject
    {
        public Model model;
        public string name;
        public bool picked = false;
        public bool matched = false;
        public bool flipped = false;
        /// <summary>
        /// Degrees about Z: 0 is face down, 180 face up.
        /// </summary>
        public float flipRotation = 0;
    }
}
