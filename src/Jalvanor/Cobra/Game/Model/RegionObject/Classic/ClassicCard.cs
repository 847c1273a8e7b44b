/*
 * A standard playing card whose suit, rank and internal value live as string properties in the
 * inherited property list, under the keys below, and are converted on every read.
 */
namespace JalvaNor.Cobra.Game.Model.RegionObject.Classic
{
	public class ClassicCard : RegionObjectBase
	{
		protected const string keySuit = "suit";
		protected const string keyRank = "rank";
		protected const string keyInternalValue = "internal_value";

		public ClassicCard()
		{
		}

		public ClassicCard(ClassicCard data) : base(data)
		{
		}

		/// <summary>
		/// Copies through the ClassicCard copy constructor, so the copy keeps this type.
		/// </summary>
		public override RegionObjectBase Copy()
		{
			return new ClassicCard(this);
		}

		public SUIT Suit
		{
			// Parses the suit text on each call; text that SuitHelper does not recognise yields
			// SUIT.NONE.
			get { return SuitHelper.SuitFromName(SuitString); }
		}

		public string SuitString
		{
			get { return GetProperty(keySuit); }
		}
		
		public int Rank
		{
			get { return GetPropertyAsInt(keyRank); }
		}
		
		public int InternalValue
		{
			get { return GetPropertyAsInt(keyInternalValue); }
		}

		/// <summary>
		/// Cards match on suit text and rank only, so Id and internal value are ignored and the
		/// suit text comparison is case-sensitive.
		/// </summary>
		public override bool Equals(RegionObjectBase obj)
		{
			ClassicCard cc = obj as ClassicCard;
			if (cc == null)
			{
				return false;
			}
			return SuitString == cc.SuitString && Rank == cc.Rank;
		}
	}
}
