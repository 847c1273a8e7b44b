/*
 * Wraps a CobraPlayer whose data can be swapped through ReplaceData, which raises OnDataReplaced,
 * while the GamePlayer object stays the same. Equality compares the wrapped data's Id().
 */
using System;
using JalvaNor.Cobra.Core.Model;

namespace JalvaNor.Cobra.Game.Model
{
	public class GamePlayer
	{
		public event Action<GamePlayer> OnDataReplaced;

		public CobraPlayer Data
		{
			get;
			private set;
		}

		public string Name
		{
			get { return Data.Name(); }
		}

		public bool IsMe
		{
			get { return Data.IsMe(); }
		}

		public bool IsAI
		{
			get { return Data.IsAI(); }
		}

		private int hashCode;

		public GamePlayer(CobraPlayer data)
		{
			this.Data = data;
			// The hash is taken once from the first data's Id and does not change when ReplaceData
			// swaps the data.
			hashCode = data.Id().GetHashCode();
		}
		
		public void ReplaceData(CobraPlayer data)
		{
			this.Data = data;
			if(this.OnDataReplaced != null)
			{
				this.OnDataReplaced(this);
			}
		}

		public override bool Equals(object obj)
		{
			GamePlayer other = obj as GamePlayer;
			if(other == null)
			{
				return false;
			}
			return Data.Id() == other.Data.Id();
		}
		
		public override int GetHashCode()
		{
			return this.hashCode;
		}

		public override string ToString ()
		{
			return this.Name;
		}
	}
}
