/*
 * Groups players under an integer Id. Contains relies on GamePlayer.Equals, so it matches players
 * by their data Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Core.Util;
using JalvaNor.Cobra.Core.Model;

namespace JalvaNor.Cobra.Game.Model
{
    public class GameTeam
	{
		public int Id
		{
			get;
			private set;
		}

        private List<GamePlayer> playerList = new List<GamePlayer>();
        public List<GamePlayer> PlayerList
        {
			get { return this.playerList; }
        }

		public GameTeam(int id)
		{
			this.Id = id;
		}

		/// <summary>
		/// There is no duplicate check, so adding a player twice stores it twice.
		/// </summary>
		public void AddPlayer(GamePlayer player)
		{
			this.playerList.Add(player);
		}

		public bool Contains(GamePlayer player)
		{
			return this.playerList.Contains(player);
		}
	}
}
