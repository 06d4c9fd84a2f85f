// Stand-in for XNA's Gamer Services (Microsoft.Xna.Framework.GamerServices), which MonoGame does
// not ship. It stands for the console's store service and answers as an unpaid copy: the game
// runs in trial mode. Nothing here unlocks it; only a test may set trialMode itself.
namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    public static class Guide
    {
        static bool trialMode = true;

        public static bool IsTrialMode
        {
            get { return trialMode; }
        }
    }
}
