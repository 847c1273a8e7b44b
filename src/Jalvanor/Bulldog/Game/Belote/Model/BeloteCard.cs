/*
 * Card model for Belote that adds trump-specific values read from the card's property store by
 * key. IsCardHigher compares trumps by TrumpInternalValue, and Copy returns a BeloteCard so copies
 * keep this type.
 */
using UnityEngine;

using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.Belote.Model
{
	public class BeloteCard : ClassicCard
	{
		protected const string keyTrumpValue = "trump_value";
		protected const string keyTrumpInternalValue = "trump_internal_value";
		
		public BeloteCard()
		{
		}
		
		public BeloteCard(BeloteCard data) : base(data)
		{
		}
		
		public override RegionObjectBase Copy()
		{
			return new BeloteCard(this);
		}

		public int TrumpValue
		{
			get{ return GetPropertyAsInt(keyTrumpValue); }
		}
		
		public int TrumpInternalValue
		{
			get{ return GetPropertyAsInt(keyTrumpInternalValue); }
		}
	}
}
