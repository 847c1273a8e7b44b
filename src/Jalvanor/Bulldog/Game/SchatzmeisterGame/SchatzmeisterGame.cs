/*
 * Sets up the Schatzmeister variant on top of WizardGame. It fixes the name, deck data, round
 * count and trick score, and rewrites two card ranks before layout. It also controls when the
 * local player's hand cards are shown face up.
 */
using JalvaNor.Bulldog.Game.Wizard;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.SchatzmeisterGame
{
    public class SchatzmeisterGame : WizardGame
    {
        protected override void Awake()
        {
            // gameName is assigned before base.Awake so the base setup sees it, while the fields
            // below are assigned after it and replace any values it set.
            gameName = "Schatzmeister";
            base.Awake();
            deckDataPath = "GameConfig/DeckData/Schatzmeister_data";
            maxRounds = 15;
            trickScore = 5;
        }

        protected override void ApplyPreLayout()
        {
            // Ranks are rewritten before base.ApplyPreLayout so the base layout uses them. Jacks
            // become 14, tens become 0, and every other rank keeps its value.
            foreach (RegionObjectBase cardData in CGManager.Game.CardList)
            {
                switch (cardData.GetPropertyAsInt(keyRank))
                {
                    case (int) CARDVALUE.JACK:
                        cardData.SetProperty(keyRank, "14");
                        break;
                    case (int) CARDVALUE.TEN:
                        cardData.SetProperty(keyRank, "0");
                        break;
                }
            }

            base.ApplyPreLayout();
        }

        protected override void HandleSetTrump(SUIT trump)
        {
            base.HandleSetTrump(trump);
            IRegion handRegion = CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND);

            foreach (IRegionObject regionObject in handRegion.GetRegionObjectList())
                regionObject.FaceUp();
        }

        protected override void HandleOnDealerChanged(CobraPlayer dealer)
        {
            base.HandleOnDealerChanged(dealer);
            // For the local dealer, the hand stops turning cards face up as they enter. The loop
            // in HandleSetTrump later flips every card in that hand face up.
            if (dealer == CGManager.Me)
            {
                IRegion handRegion = CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND);
                handRegion.GetData().RemoveBehaviour("CARD_ENTER", "FACE_UP");
            }
        }
    }
}
