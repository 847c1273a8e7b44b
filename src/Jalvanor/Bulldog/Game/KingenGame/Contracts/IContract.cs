using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.KingenGame.Contracts
{
  /// <summary>
  /// The rules of one Kingen round: which cards may be played, who wins a trick, whose turn is
  /// next and what the taken cards cost.
  /// </summary>
  public interface IContract
  {
    List<IRegionObject> GetValidCards(List<IRegionObject> cards, List<IRegionObject> tableCards);
    IRegionObject GetBestMove(List<IRegionObject> cards, List<IRegionObject> tableCards);
    bool IsRoundFinished(List<IRegionObject> tableCards);
    CobraPlayer GetWinningPlayer(List<IRegionObject> tableCards);
    CobraPlayer GetNextPlayer(List<IRegionObject> tableCards);
    CobraPlayer GetStartingPlayerForNextRound(List<IRegionObject> tableCards);
    int GetPoints(CobraPlayer player);
    void UpdatePlayedCards(List<IRegionObject> tableCards);
  }
}
