/*
 * Holds two public fields, an integer state and a float time, both starting at zero.
 */
using Microsoft.Xna.Framework;

namespace Landmark
{
    class StateManager
    {
        public int state = 0;
        public float stateTime = 0;
    }
}
