/*
 * Declares a Unity-positioned table region: its bounds, layout, owning player or team, the region
 * objects it holds, sorting, shuffling and bound tests. It also offers enter and leave
 * subscriptions through the two delegates.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.Region;
using JalvaNor.Cobra.Game.View.Region.Layout;
using JalvaNor.Cobra.Game.View.RegionObject;
using UnityEngine;

namespace JalvaNor.Cobra.Game.View.Region
{
	/// <summary>
	/// Subscribers registered through SubscribeRegionEnter receive the region and the object
	/// entering it.
	/// </summary>
	public delegate void OnEnterRegion(IRegion region, IRegionObject obj);

	public delegate void OnLeaveRegion(IRegion region, IRegionObject obj);

	/// <summary>
	/// A table area holding region objects, as the card game manager and the games see it.
	/// </summary>
	public interface IRegion
	{
		Vector3 Position { get; set; }
		Vector3 TopLeft { get; set; }
		Vector3 BottomRight { get; set; }
		ILayoutBehaviour LayoutBehavior { get; }

		void SetManager(CardGameManager manager);
		void SetData(RegionBase data);
		RegionBase GetData();
		void SetPlayer(CobraPlayer player);
		CobraPlayer GetPlayer();
		void SetTeam(Team team);
		Team GetTeam();

		List<IRegionObject> GetRegionObjectList();
		/// <summary>
		/// The double-underscore setter replaces the whole object list, whereas EnterRegion and
		/// LeaveRegion handle single objects.
		/// </summary>
		void __SetRegionObjectList(List<IRegionObject> regionObjectList);
		void EnterRegion(IRegionObject obj);
		void LeaveRegion(IRegionObject obj);
		void Remove(IRegionObject obj);

		void SetSort(string type);
		void SetLayout(string type);
		void SortAndLayout();
		/// <summary>
		/// There are two shuffles: one by a CardRegion.ShuffleType, and one taking an explicit
		/// object list.
		/// </summary>
		void Shuffle(CardRegion.ShuffleType type);
		void Shuffle(List<IRegionObject> objList);

		bool OutOfBounds(Vector3 position);
		Vector3 GetBorderPos(Vector3 position, float padding);

		void SubscribeRegionEnter(OnEnterRegion func);
		void SubscribeRegionLeave(OnLeaveRegion func);
	}
}
