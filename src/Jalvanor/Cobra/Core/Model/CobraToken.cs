/*
 * Reads a token's activation state and its rewards from the first token element in an XML
 * document, parsing each reward element through CobraReward.ParseFromXmlElement.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;
using JalvaNor.Cobra.Core.Service;

namespace JalvaNor.Cobra.Core.Model
{
	public class CobraToken
	{
		private bool activated;
		List<CobraReward> rewardList;
		
		public CobraToken(bool activated, List<CobraReward> rewardList)
		{		
			this.activated = activated;
			this.rewardList = rewardList;
		}
		
		public static CobraToken ParseFromXML(XmlDocument xml)
		{
			XmlElement root = (XmlElement) xml.DocumentElement.GetElementsByTagName("token")[0];
			
			// Only the exact lowercase text "true" counts as activated; any other value, or a
			// missing attribute, gives false.
			bool activated = (root.GetAttribute("activated")).Equals("true");
			List<CobraReward> rewardList = null;
			XmlNodeList test = root.GetElementsByTagName("reward-list");
			
			// RewardList stays null when no reward-list element exists, but becomes an empty list
			// when the element exists without rewards.
			if (test.Count > 0)
			{
				rewardList = new List<CobraReward>();
				XmlElement rewardListElement = ((XmlElement)test[0]);

				foreach (XmlElement rewardElement in rewardListElement.GetElementsByTagName("reward"))
				{
					rewardList.Add(CobraReward.ParseFromXmlElement(rewardElement));
				}
			}
			
			return new CobraToken(activated, rewardList);
		}
		
		public bool Activated
		{
			get
			{
				return activated;
			}
		}
		
		public List<CobraReward> RewardList
		{
			get
			{
				return rewardList;
			}
		}
		
		public override string ToString()
		{
			return "[Theme{activated=" + activated + ", numRewards=" + ((rewardList != null)? rewardList.Count : 0)  + "}]";
		}
	}
}
