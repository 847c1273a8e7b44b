/*
 * Reads a layout XML document into regions. Every property element becomes an entry of
 * propertyData, and reference-width and reference-height from there set the reference area in
 * sizeInfo. Each region element is checked for its id, name and owner, turned into a CardRegion
 * that is added to the game, and given a CardRegionViewInfo. That view info gets edge distances
 * resolved against the reference area plus its visual, layout, sort and trigger behaviours. The
 * view infos are returned in document order, and a broken rule throws and stops the parse.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.Model.Region;
using JalvaNor.Cobra.Core.Model;
using UnityEngine;

namespace JalvaNor.Cobra.Game.IO {
    public static class LayoutParser {

        public static List<CardRegionViewInfo> Parse(XmlDocument doc, CardGame game, GameSizeInfo sizeInfo, PropertyBasedData propertyData) {

            // GetElementsByTagName searches the whole document, so property elements nested
            // anywhere, even inside regions, are collected; those without a name are skipped.
            XmlNodeList propertyNodeList = doc.GetElementsByTagName("property");
            foreach(XmlElement propertyElement in propertyNodeList) {
                string name = propertyElement.GetAttribute("name");
                string val = propertyElement.InnerText;
                if(!string.IsNullOrEmpty(name)) {
                    propertyData.Add(name, val);
                }
            }

            // These are read after all properties have been added, so the reference size must come
            // from the document or already be in propertyData; the edge calculations below use it.
            sizeInfo.ReferenceWidth = propertyData.GetInt("reference-width");
            sizeInfo.ReferenceHeight = propertyData.GetInt("reference-height");

            //regions

            List<CardRegionViewInfo> regions = new List<CardRegionViewInfo>();

            XmlNodeList regionNodeList = doc.GetElementsByTagName("region");
            foreach(XmlElement regionElement in regionNodeList) {
                string id = regionElement.GetAttribute("id");
                string regionName = regionElement.GetAttribute("name");
                int? playerId = XmlUtil.TryGetAttributeAsInt(regionElement, "player-id");
                int? teamId = XmlUtil.TryGetAttributeAsInt(regionElement, "team-id");

                // Naming rules: an id is always required, a name requires exactly one of player-id
                // and team-id, and either of those ids requires a name.
                if(string.IsNullOrEmpty(id)) {
                    throw new Exception("Id should be defined for a region");
                }
                // Example: name="hand" with player-id="1" passes, while name="hand" alone or
                // player-id="1" alone throws.
                if(!string.IsNullOrEmpty(regionName) && playerId == null && teamId == null) {
                    throw new Exception("Can't assign name without player or team. id: " + id);
                }
                if(playerId != null && teamId != null) {
                    throw new Exception("Region can't have 'player-id' and 'team-id'");
                }
                if(string.IsNullOrEmpty(regionName)) {
                    if(playerId != null || teamId != null) {
                        throw new Exception("Can't assign 'player-id' or 'team-id' with no name");
                    }
                }

                GamePlayer gamePlayer = null;
                if(playerId != null) {
                    // The player-id from the file is mapped to an index in game.Players through
                    // GetClientPlayerIndex rather than used as an index directly; team-id is
                    // mapped likewise through GetClientTeamIndex.
                    int playerIndex = game.GetClientPlayerIndex((int)playerId);
                    gamePlayer = game.Players[playerIndex];
                }
                GameTeam gameTeam = null;
                if(teamId != null) {
                    int teamIndex = game.GetClientTeamIndex((int)teamId);
                    gameTeam = game.Teams[teamIndex];
                }
                CardRegion region = new CardRegion(game, id, regionName, gamePlayer, gameTeam);
                // The region is added to the game before its geometry is checked, so a throw
                // further down leaves it registered.
                game.AddRegion(region);

                CardRegionViewInfo regionViewInfo = new CardRegionViewInfo(region);
                regions.Add(regionViewInfo);

                int? top = null;
                if(regionElement.HasAttribute("top")) {
                    top = XmlUtil.GetAttributeAsInt(regionElement, "top");
                }

                int? left = null;
                if(regionElement.HasAttribute("left")) {
                    left = XmlUtil.GetAttributeAsInt(regionElement, "left");
                }

                int? bottom = null;
                if(regionElement.HasAttribute("bottom")) {
                    bottom = XmlUtil.GetAttributeAsInt(regionElement, "bottom");
                }

                int? right = null;
                if(regionElement.HasAttribute("right")) {
                    right = XmlUtil.GetAttributeAsInt(regionElement, "right");
                }

                // Each axis needs at least one edge, and a missing edge is derived from the other
                // one using height or width.
                if((top == null && bottom == null) || (left == null && right == null)) {
                    throw new Exception("At least the left or right and top or bottom should be defined for the regions: " + id);
                }

                if(top == null || bottom == null) {
                    if(!regionElement.HasAttribute("height")) {
                        throw new Exception("A height should be defined for the regions if you're not ussing the top or bottom");
                    }
                    int height = XmlUtil.GetAttributeAsInt(regionElement, "height");

                    // Example: ReferenceHeight 600, bottom 50 and height 100 give Top = 600 - 50 -
                    // 100 = 450, the distance from the top edge.
                    if(top == null) {
                        regionViewInfo.Bottom = (int)bottom;
                        regionViewInfo.Top = sizeInfo.ReferenceHeight - regionViewInfo.Bottom - height;
                    }
                    // Example: top 20 and height 100 with a ReferenceHeight of 600 give Bottom =
                    // 600 - 20 - 100 = 480.
                    if(bottom == null) {
                        regionViewInfo.Top = (int)top;
                        regionViewInfo.Bottom = sizeInfo.ReferenceHeight - regionViewInfo.Top - height;
                    }
                } else {
                    // When both edges are given, any height attribute is ignored; the same holds
                    // for width below.
                    regionViewInfo.Top = (int)top;
                    regionViewInfo.Bottom = (int)bottom;
                }

                if(left == null || right == null) {
                    if(!regionElement.HasAttribute("width")) {
                        throw new Exception("A width should be defined for the regions if you're not ussing the left or right");
                    }
                    int width = XmlUtil.GetAttributeAsInt(regionElement, "width");

                    // Example: ReferenceWidth 800, right 30 and width 200 give Left = 570; with
                    // left 10 instead of right, Right = 590.
                    if(left == null) {
                        regionViewInfo.Right = (int)right;
                        regionViewInfo.Left = sizeInfo.ReferenceWidth - regionViewInfo.Right - width;
                    }
                    if(right == null) {
                        regionViewInfo.Left = (int)left;
                        regionViewInfo.Right = sizeInfo.ReferenceWidth - regionViewInfo.Left - width;
                    }
                } else {
                    regionViewInfo.Left = (int)left;
                    regionViewInfo.Right = (int)right;
                }

                // The attributes z and "can-rearrage-cards" are read under the names as written;
                // what a missing attribute yields depends on XmlUtil.
                regionViewInfo.ZIndex = XmlUtil.GetAttributeAsFloat(regionElement, "z");

                regionViewInfo.CanRearrangeCards = XmlUtil.GetAttributeAsBool(regionElement, "can-rearrage-cards");

                // Descendants are searched, so a single visual element nested anywhere in the
                // region is found, and a second one anywhere throws.
                XmlNodeList visualNodeList = regionElement.GetElementsByTagName("visual");
                if(visualNodeList.Count == 1) {
                    regionViewInfo.VisualRegionViewInfo = new VisualRegionViewInfo();
                    XmlElement visualElement = (XmlElement)visualNodeList[0];
                    regionViewInfo.VisualRegionViewInfo.ParseFromElement(visualElement);
                } else if(visualNodeList.Count > 1) {
                    throw new Exception("More than 1 visual layout has been specified, please only specify 1.");
                }

                Model.Region.LayoutBehaviour defaultBehaviour = null;
                // visualNodeList is reused for the layout, sort and behaviour elements.
                visualNodeList = regionElement.GetElementsByTagName("layout");
                List<Model.Region.LayoutBehaviour> behaviourList = new List<Model.Region.LayoutBehaviour>(visualNodeList.Count);
                for(int i = 0; i < visualNodeList.Count; i++) {
                    XmlElement layoutElement = (XmlElement)visualNodeList[i];
                    Model.Region.LayoutBehaviour behaviour = new Model.Region.LayoutBehaviour();
                    behaviour.ParseFromElement(layoutElement);
                    behaviourList.Add(behaviour);
                    // A later layout marked default replaces an earlier one, so the last default
                    // wins. Without any default the first layout is used, and a region with no
                    // layout throws.
                    if(behaviour.IsDefault) {
                        defaultBehaviour = behaviour;
                    }
                }
                if(defaultBehaviour == null) {
                    if(behaviourList.Count > 0) {
                        defaultBehaviour = behaviourList[0];
                    } else {
                        throw new Exception("no layout behaviour found on region: " + region.Id);
                    }
                }
                if(defaultBehaviour != null) {
                    regionViewInfo.LayoutBehaviour = defaultBehaviour.Type;
                    regionViewInfo.LayoutProperties = defaultBehaviour.Properties;
                }

                // Sorting is optional: the same default rule applies, and SortBehaviour stays null
                // when the region has no sort element.
                Model.Region.SortBehaviour defaultSort = null;
                visualNodeList = regionElement.GetElementsByTagName("sort");
                List<Model.Region.SortBehaviour> sortList = new List<Model.Region.SortBehaviour>(visualNodeList.Count);
                for(int i = 0; i < visualNodeList.Count; i++) {
                    XmlElement sortElement = (XmlElement)visualNodeList[i];
                    Model.Region.SortBehaviour behaviour = new Model.Region.SortBehaviour();
                    behaviour.ParseFromElement(sortElement);
                    sortList.Add(behaviour);
                    if(behaviour.IsDefault) {
                        defaultSort = behaviour;
                    }
                }
                if(defaultSort == null && sortList.Count > 0) {
                    defaultSort = sortList[0];
                }
                if(defaultSort != null) {
                    regionViewInfo.SortBehaviour = defaultSort.Type;
                }

                visualNodeList = regionElement.GetElementsByTagName("behaviour");
                regionViewInfo.BehaviourList = new List<RegionBehaviour>(visualNodeList.Count);
                for(int i = 0; i < visualNodeList.Count; i++) {
                    XmlElement behaviourElement = (XmlElement)visualNodeList[i];
                    // val stays null when the value attribute is absent, whereas GetAttribute
                    // returns an empty string for a missing trigger or action; this keeps a
                    // present but empty value apart from no value.
                    string val = null;
                    if(behaviourElement.HasAttribute("value")) {
                        val = behaviourElement.GetAttribute("value");
                    }
                    regionViewInfo.BehaviourList.Add(
                        new RegionBehaviour(
                            behaviourElement.GetAttribute("trigger"),
                            behaviourElement.GetAttribute("action"),
                            val
                        )
                    );
                }

            }
            
            return regions;
        }
    }
}
