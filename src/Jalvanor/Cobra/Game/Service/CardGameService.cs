/*
 * Builds messages about card-table events and sends them to the room or to a single user through
 * the Multiplayer service inherited from GameService. These events are rotation, the end of a
 * deal, shuffles, move requests, denials, completed moves and dealer changes. Each room message is
 * a CobraObject whose "internal_cobra_command" key names the event, next to ids of the card and
 * target region. Region name, player, team and owner are added only when they are non-null.
 * RequestCardMove and CardMoved both build their payload with ParseCardMoveData, so the two
 * messages carry the same fields.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using System.Collections.Generic;
namespace JalvaNor.Cobra.Game.Service
{
    public class CardGameService : GameService
    {
        public CardGameService()
        {
        }
        /// <summary>
        /// Sends only the card id under CardRotated; no orientation values go with it. An offline
        /// or null room sends nothing.
        /// </summary>
        public void CardRotated(CobraRoom room, IRegionObject card)
        {
            if (room == null || room.IsOffline)
            {
                return;
            }
            CobraObject data = new CobraObject();
            data.Put("internal_cobra_command", "CardRotated");
            data.Put("cardId", card.GetData().Id);
            this.services.Multiplayer.SendMessageToRoom(room, data);
        }
        /// <summary>
        /// fromRegion is passed through as given, with no check for null or empty.
        /// </summary>
        public void DealFinished(CobraRoom room, string fromRegion)
        {
            if (room == null || room.IsOffline)
            {
                return;
            }
            CobraObject data = new CobraObject();
            data.Put("internal_cobra_command", "DealFinished");
            data.Put("fromRegion", fromRegion);
            this.services.Multiplayer.SendMessageToRoom(room, data);
        }
        /// <summary>
        /// Packs one entry per card into a single CardsShuffled message, so the whole shuffle
        /// reaches the room as one send rather than one message per card.
        /// </summary>
        public void CardsShuffled(CobraRoom room, List<IRegionObject> cardList)
        {
            if (room == null || room.IsOffline)
            {
                return;
            }
            // The array is sized to cardList.Count and filled in foreach order using num as the
            // write index, so entry order matches the list order. An empty list sends an empty
            // array.
            CobraObject[] array = new CobraObject[cardList.Count];
            int num = 0;
            foreach (IRegionObject current in cardList)
            {
                CobraObject cobraObject = new CobraObject();
                IRegion previousRegion = current.GetPreviousRegion();
                IRegion currentRegion = current.GetCurrentRegion();
                if (previousRegion == null)
                {
                    previousRegion = currentRegion;
                }
                cobraObject.Put("cardId", current.GetData().Id);
                // Each entry names the region the card is in now, taken from GetCurrentRegion.
                cobraObject.Put("toRegionId", currentRegion.GetData().Id);
                if (currentRegion.GetData().Name != null)
                {
                    cobraObject.Put("toRegionName", currentRegion.GetData().Name);
                }
                if (currentRegion.GetPlayer() != null)
                {
                    cobraObject.Put("toPlayer", currentRegion.GetPlayer().ToCobraObject());
                }
                if (currentRegion.GetTeam() != null)
                {
                    cobraObject.Put("toTeam", currentRegion.GetTeam().ToCobraObject());
                }
                // Position and rotation are the card's current transform values, widened from
                // float to double before being stored.
                UnityEngine.Vector3 pos = current.GetPos();
                UnityEngine.Vector3 rot = current.GetRot();
                cobraObject.Put("positionX", (double)pos.x);
                cobraObject.Put("positionY", (double)pos.y);
                cobraObject.Put("positionZ", (double)pos.z);
                cobraObject.Put("rotationX", (double)rot.x);
                cobraObject.Put("rotationY", (double)rot.y);
                cobraObject.Put("rotationZ", (double)rot.z);
                // Region size is sent only for FreeLayout regions, computed as BottomRight minus
                // TopLeft on each axis. For example, TopLeft.x 1 and BottomRight.x 5 give a width
                // of 4.
                if (currentRegion.LayoutBehavior is JalvaNor.Cobra.Game.View.Region.Layout.FreeLayout)
                {
                    cobraObject.Put("toRegionWidth", (double)(currentRegion.BottomRight.x - currentRegion.TopLeft.x));
                    cobraObject.Put("toRegionHeight", (double)(currentRegion.BottomRight.y - currentRegion.TopLeft.y));
                }
                array[num] = cobraObject;
                num++;
            }
            CobraObject data = new CobraObject();
            data.Put("internal_cobra_command", "CardsShuffled");
            data.Put("cardList", array);
            this.services.Multiplayer.SendMessageToRoom(room, data);
        }
        /// <summary>
        /// Unlike CardMoved, this checks only for a null room, so it also runs for offline rooms.
        /// It passes true as the third argument of SendMessageToRoom.
        /// </summary>
        public void RequestCardMove(CobraRoom room, IRegionObject card, IRegion toRegion)
        {
            if (room == null)
            {
                return;
            }
            CobraObject cobraObject = this.ParseCardMoveData(card, toRegion);
            // Reuses the CardMovedToRegion payload but puts RequestCardMoveToRegion under the same
            // command key, after ParseCardMoveData has set it.
            cobraObject.Put("internal_cobra_command", "RequestCardMoveToRegion");
            this.services.Multiplayer.SendMessageToRoom(room, cobraObject, true);
        }
        /// <summary>
        /// Refuses a card move for the given player, and only checks for a null room.
        /// </summary>
        public void DenyRequestCardMove(CobraRoom room, CobraPlayer player, IRegionObject card)
        {
            if (room == null)
            {
                return;
            }
            // When the refused player is the local one, no message is sent. The card's current
            // region is re-sorted and laid out again locally instead.
            if (player.IsMe())
            {
                card.GetCurrentRegion().SortAndLayout();
                return;
            }
            CobraObject cobraObject = new CobraObject();
            cobraObject.Put("cardId", card.GetData().Id);
            // Remote players get a direct user message holding only the card id. The command name
            // is passed as an argument here rather than stored in the payload.
            this.services.Multiplayer.SendMessageToUser(player, "DenyRequestCardMoveToRegion", cobraObject);
        }
        /// <summary>
        /// Broadcasts the finished move with the same fields as a request. It is skipped for null
        /// or offline rooms.
        /// </summary>
        public void CardMoved(CobraRoom room, IRegionObject card, IRegion toRegion)
        {
            if (room == null || room.IsOffline)
            {
                return;
            }
            CobraObject data = this.ParseCardMoveData(card, toRegion);
            this.services.Multiplayer.SendMessageToRoom(room, data);
        }
        /// <summary>
        /// Serializes a card move without sending it. The hasQueuedLayout flag is always present,
        /// so a receiver can tell whether position fields follow.
        /// </summary>
        public CobraObject ParseCardMoveData(IRegionObject card, IRegion toRegion)
        {
            CobraObject cobraObject = new CobraObject();
            cobraObject.Put("internal_cobra_command", "CardMovedToRegion");
            cobraObject.Put("cardId", card.GetData().Id);
            cobraObject.Put("toRegionId", toRegion.GetData().Id);
            cobraObject.Put("hasQueuedLayout", card.HasQueuedLayout());
            if (toRegion.GetData().Name != null)
            {
                cobraObject.Put("toRegionName", toRegion.GetData().Name);
            }
            if (toRegion.GetPlayer() != null)
            {
                cobraObject.Put("toPlayer", toRegion.GetPlayer().ToCobraObject());
            }
            if (toRegion.GetTeam() != null)
            {
                cobraObject.Put("toTeam", toRegion.GetTeam().ToCobraObject());
            }
            if (card.GetOwner() != null)
            {
                cobraObject.Put("owner", card.GetOwner().ToCobraObject());
            }
            // Position and rotation come from the card's queued layout, not its current transform,
            // and only when one is queued.
            if (card.HasQueuedLayout())
            {
                UnityEngine.Vector3 queuedPosition = card.GetQueuedPosition();
                UnityEngine.Vector3 queuedRotation = card.GetQueuedRotation();
                cobraObject.Put("positionX", (double)queuedPosition.x);
                cobraObject.Put("positionY", (double)queuedPosition.y);
                cobraObject.Put("positionZ", (double)queuedPosition.z);
                cobraObject.Put("rotationX", (double)queuedRotation.x);
                cobraObject.Put("rotationY", (double)queuedRotation.y);
                cobraObject.Put("rotationZ", (double)queuedRotation.z);
                // Here region size is included for any layout type whenever a layout is queued.
                // CardsShuffled, by contrast, sends it only for FreeLayout regions.
                cobraObject.Put("toRegionWidth", (double)(toRegion.BottomRight.x - toRegion.TopLeft.x));
                cobraObject.Put("toRegionHeight", (double)(toRegion.BottomRight.y - toRegion.TopLeft.y));
            }
            return cobraObject;
        }
        /// <summary>
        /// The player is serialized without a null check, so it must be non-null. True is passed as
        /// the third argument to SendMessageToRoom, as in RequestCardMove.
        /// </summary>
        public void ChangeDealer(CobraRoom room, CobraPlayer player)
        {
            if (room == null)
            {
                return;
            }
            CobraObject cobraObject = new CobraObject();
            cobraObject.Put("internal_cobra_command", "DealerChanged");
            cobraObject.Put("player", player.ToCobraObject());
            this.services.Multiplayer.SendMessageToRoom(room, cobraObject, true);
        }
        /// <summary>
        /// Sends the given data unchanged to one player under internal_cobra_command_sync, with no
        /// room or offline check.
        /// </summary>
        public void SyncWithPlayer(CobraPlayer player, CobraObject data)
        {
            this.services.Multiplayer.SendMessageToUser(player, "internal_cobra_command_sync", data);
        }
    }
}
