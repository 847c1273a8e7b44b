/*
 * Builds the card list from XML. ParseContent creates or updates cards from each card element of
 * the content document. When a layout document is given, Parse first loads it into a DeckBase and
 * afterwards copies each card's Front and Back from the deck card that matches it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Util;
using UnityEngine;

namespace JalvaNor.Cobra.Game.IO {
    public static class DeckParser {

        public static List<Card> Parse(XmlDocument contentDoc, XmlDocument layoutDoc, CardRegion startRegion, CardGame game) {
            Type baseType = typeof(RegionObjectBase);
            Type cardDataType = game.CardDataType;
            // Card data is created by reflection from this type, so the type must derive from
            // RegionObjectBase.
            if(!baseType.IsAssignableFrom(cardDataType)) {
                throw new InvalidCastException("Can't use type '" + cardDataType.Name + "' as card data type because it does not implement " + baseType.Name);
            }
            DeckBase deckCards = null;
            if(layoutDoc != null) {
                deckCards = new DeckBase();
                deckCards.CardType = cardDataType;
                deckCards.ParseFromXml(layoutDoc);
            }
            List<Card> cards = ParseContent(contentDoc, cardDataType, startRegion, game);
            if(deckCards != null) {
                
                foreach(Card card in cards) {
                    RegionObjectBase deckCard = deckCards.GetEqualCard(card.Data);
                    if(deckCard != null) {
                        card.Data.Front = deckCard.Front;
                        card.Data.Back = deckCard.Back;
                    } else {
                        // A card with no deck match keeps whatever Front and Back the content gave
                        // it.
                        JalvaNor.Cobra.Core.Util.Log.Warning("DeckCard not found for " + card.Data.Id + ". This may cause problems if the front and back aren't set in the card.");
                    }
                }
            }
            return cards;
        }

        public static List<Card> ParseContent(XmlDocument contentDoc, Type cardDataType, CardRegion startRegion, CardGame game) {
            if(startRegion == null) {
                throw new ArgumentNullException("startRegion");
            }
            // Starts from the game's existing cards, so parsing a card again updates it instead of
            // adding a duplicate.
            List<Card> cards = game.GetCardList();

            XmlNodeList cardNodeList = contentDoc.GetElementsByTagName("card");
            foreach(XmlElement cardElement in cardNodeList) {
                RegionObjectBase cardData = Activator.CreateInstance(cardDataType) as RegionObjectBase;
                cardData.ParseFromXmlElement(cardElement);

                // Matching is by Id, and string.Equals also treats two null ids as equal. When an
                // element's Id matches an existing card, that card's data is parsed again from the
                // element and the newly created object is discarded, so a repeated id within one
                // document updates the first card.
                Card c = cards.Find((Card card) => {
                    return string.Equals(card.Data.Id, cardData.Id);
                });
                if(c != null) {
                    c.Data.ParseFromXmlElement(cardElement);
                } else {
                    cards.Add(new Card(cardData));
                }
            }

            return cards;
        }
    }
}
