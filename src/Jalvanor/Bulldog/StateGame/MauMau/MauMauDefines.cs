/*
 * Region ids for the stock and discard piles, used by the deal and states.
 */
using System;

namespace JalvaNor.Bulldog.StateGame.MauMau {
    public class MauMauDefines : GeneralDefines {
        public const String StockPileId = "stock-pile";
        public const String DiscardPileId = "discard-pile";
    }
}
