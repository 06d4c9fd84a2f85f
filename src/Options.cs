namespace Landmark
{
    /// <summary>
    /// Difficulty 0 Easy, 1 Normal, 2 Hard, 3 Extreme; autoRotate is on for Extreme.
    /// </summary>
    class Options
    {
        public int difficulty = 0;
        public bool autoRotate = false;
    }
}
