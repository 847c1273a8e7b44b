/*
 * Models the in-game bids as SpecialAction subclasses: each one overrides GetBidBack to return a
 * single fixed DoppelkopfGame.InGameBids value, and they all share DoAction, which announces the
 * bid to the room. OnNullButton maps to NONE, which CalCulateScore does not count as a bid.
 */
using JalvaNor.Bulldog.Game.Doppelkopf;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Core;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Util;
using JalvaNor.Cobra.Game.Manager.Classic;

public abstract class SpecialAction
{
    /// <summary>
    /// Sends an ingameBidMade room message that carries the player and the concrete subclass's full
    /// type name, so receivers can tell which bid was made.
    /// </summary>
    public virtual void DoAction(DoppelkopfGame game, CobraPlayer player){

        CobraObject cmdObject = new CobraObject();
        cmdObject.Put("cmd", "ingameBidMade");
        cmdObject.Put("player", player.ToCobraObject());
        cmdObject.Put("action", GetType().FullName);
        game.CGManager.SendRoomMessage(cmdObject,true);

    }

    /// <summary>
    /// The bid value that the scoring and bid-check helpers read.
    /// </summary>
    public abstract DoppelkopfGame.InGameBids GetBidBack();

}

class No90Action : SpecialAction
{

    public override DoppelkopfGame.InGameBids GetBidBack()
    {
        return DoppelkopfGame.InGameBids.No90;
    }
}

class OnSchwarzAction : SpecialAction
{

    public override DoppelkopfGame.InGameBids GetBidBack()
    {
        return DoppelkopfGame.InGameBids.Schwarz;
    }
}



class No30Action : SpecialAction
{

    public override DoppelkopfGame.InGameBids GetBidBack()
    {
        return DoppelkopfGame.InGameBids.No30;
    }
}

class No60Action : SpecialAction
{
    public override DoppelkopfGame.InGameBids GetBidBack()
    {
        return DoppelkopfGame.InGameBids.No60;
    }
}


class OnReClickAction : SpecialAction {

    public override DoppelkopfGame.InGameBids GetBidBack()
    {
        return DoppelkopfGame.InGameBids.Re;
    }
}

class OnKontraClickAction : SpecialAction {

    public override DoppelkopfGame.InGameBids GetBidBack()
    {
        return DoppelkopfGame.InGameBids.Kontra;
    }
}

class OnNullButton : SpecialAction{

    public override DoppelkopfGame.InGameBids GetBidBack()
    {
        return DoppelkopfGame.InGameBids.NONE;
    }
}
