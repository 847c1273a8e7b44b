/*
 * Groups players under an id and a name and converts the team to and from a CobraObject under the
 * keys id, name and players, with each member encoded by TeamMember. Membership checks compare
 * players by their Id() value, not by reference.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using System.Collections.Generic;


namespace JalvaNor.Cobra.Game.Model
{
	public class Team {

		private int id;
		private string name;

		/// <summary>
		/// Kept in insertion order; AddMember does not check for duplicates.
		/// </summary>
		private List<TeamMember> memberList;

		public Team(int id, string name)
		{
			this.id = id;
			this.name = name;
			memberList = new List<TeamMember>();
		}

		public void AddMember(TeamMember member)
		{
			memberList.Add(member);
		}

		public int Id
		{
			get { return id; }
		}

		public string Name
		{
			get { return name; }
		}

		public List<TeamMember> MemberList
		{
			get { return memberList; }
		}

		public bool Contains(TeamMember member)
		{
			return Contains (member.Player);
		}

		/// <summary>
		/// A null player is never a member; otherwise the loop stops at the first member whose
		/// player has the same Id().
		/// </summary>
		public bool Contains(CobraPlayer player)
		{
			if ( player == null )
				return false;

			foreach ( TeamMember curMember in this.MemberList )
			{
				if (curMember.Player.Id() == player.Id() )
					return true;
			}

			return false;
		}

		public CobraObject ToCobraObject()
		{
			CobraObject o = new CobraObject();
			o.Put("id", id);
			o.Put("name", name);

			// Members are written in list order, so FromCobraObject rebuilds them in the same
			// order.
			CobraObject[] members = new CobraObject[memberList.Count];
			for (int i=0;i<memberList.Count;i++) 
			{
				members [i] = memberList[i].ToCobraObject ();
			}

			o.Put ("players", members);

			return o;
		}

		/// <summary>
		/// Reads the keys that ToCobraObject writes; each member becomes a new TeamMember and
		/// CobraPlayer built with the given services.
		/// </summary>
		public static Team FromCobraObject(CobraObject o, Services services)
		{
			Team team = new Team(o.GetInt("id"), o.GetString("name"));

			CobraObject[] members = o.GetObjectArray("players");

			for (int i=0;i<members.Length;i++) 
			{
				team.AddMember(TeamMember.FromCobraObject(members[i], services));
			}

			return team;
		}


	}
}
