/*
 * Wraps a game actor so that only the current room's master client asks it for an action; on every
 * other client GetAction does nothing.
 */
using JalvaNor.Cobra.Game.Controller;

namespace JalvaNor.Bulldog.StateGame.Controller
{
    public class MasterOnlyActor : LinkedActor
    {
        public MasterOnlyActor(GameActor actor) : base(actor, true)
        {
        }

        public override void GetAction(GameState s)
        {
            if (GameManager.Singleton.CurrentRoom.Master.IsMe())
            {
                base.GetAction(s);
            }
        }
    }
}
