namespace Landmark
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (LandmarkGame game = new LandmarkGame())
            {
                game.Run();
            }
        }
    }
}
