/*
 * Keeps a registry from player id to on-screen Avatar, with a snapshot of each avatar's transform
 * taken when it is added. The avatars can then be moved, scaled, marked as selected or made to
 * speak, all by player. Add must come first for any id: every other lookup indexes the
 * dictionaries directly. CenterAvatars tweens a group into a row, and ReturnAvatars later tweens
 * every registered avatar back to its snapshot.
 */
using UnityEngine;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using Jalvanor.Thylacine.Commons.Util;

namespace Baccarat {

public class AvatarWrapper {

	private Dictionary<int, Avatar> _avatars = new Dictionary<int, Avatar>();
	/// <summary>
	/// Position and scale captured at Add time; ReturnAvatars reads them back and nothing later
	/// updates them.
	/// </summary>
	private Dictionary<int, TransformData> _prevPos = new Dictionary<int, TransformData>();

	public AvatarWrapper () { }

	/// <summary>
	/// Dictionary.Add throws on a duplicate player id, so each player can be registered only once.
	/// </summary>
	public void Add(CobraPlayer player, Avatar ava) {
		_avatars.Add(player.Id(), ava);
		_prevPos.Add(player.Id(), ava.transform.ToData());
		ava.SetPlayer(player);
	}

	public Avatar GetAvatar(CobraPlayer player) {
		return GetAvatar(player.Id());
	}

	public Avatar GetAvatar(int player) {
		// Throws KeyNotFoundException for an id that was never added.
		return _avatars[player];
	}

	/// <summary>
	/// Reverse lookup by linear scan comparing avatar instances; returns null when the avatar is
	/// not registered.
	/// </summary>
	public int? GetPlayerId(Avatar a) {
		foreach (KeyValuePair<int, Avatar> kvp in _avatars) {
			if (kvp.Value == a) {
				return kvp.Key;
			}
		}
		return null;
	}

	public void DisableAllAvatars() {
		foreach (KeyValuePair<int, Avatar> kvp in _avatars) {
			kvp.Value.SetSelected(false);
		}
	}

	public void SetAvatarSelected(CobraPlayer player) {
		SetAvatarSelected(player, 0);
	}

	/// <summary>
	/// A null player is ignored. A positive countdown starts the avatar's countdown; zero or
	/// negative starts a 60-second spin instead.
	/// </summary>
	public void SetAvatarSelected(CobraPlayer player, float countdown) {
		if (player == null) {
			return;
		}

		if (countdown > 0) {
			GetAvatar(player).CountDown(countdown);
		} else {
			GetAvatar(player).StartSpinning(60f);
		}
	}

	public void SetSingleAvatarSelected(CobraPlayer player) {
		DisableAllAvatars();
		SetAvatarSelected(player);
	}

	public void SetSingleAvatarSelected(CobraPlayer player, float countdown) {
		DisableAllAvatars();
		SetAvatarSelected(player, countdown);
	}

	public void Say(CobraPlayer player, string msg) {
		Say(player.Id(), msg);
	}

	public void Say(int player, string msg) {
		// A message that arrives while the avatar is already talking is dropped, not queued.
		if (!GetAvatar(player).IsTalking()) {
			GetAvatar(player).Say(msg);
		}
	}

	public void CenterAvatars(List<CobraPlayer> players) {
		CenterAvatars(players, 1f);
	}

	public void CenterAvatars(List<CobraPlayer> players, float duration) {
		Vector3 scale = new Vector3(0.7f, 0.7f, 0.7f);
		float horizontalOffSet = 0.25f;
		// Starts half the row's width left of zero so the row is centred; e.g. 3 players give
		// -0.25, 0, 0.25, and 1 player sits at 0.
		float currentX = (horizontalOffSet * (players.Count - 1) / 2.0f) * -1;
		foreach (CobraPlayer p in players) {
			MoveAvatar(p, new Vector3(currentX, 0.188f, 0), duration);
			ScaleAvatar(p, scale, duration);
			currentX += horizontalOffSet;
		}
	}

	public void ReturnAvatars() {
		ReturnAvatars(1f);
	}

	public void ReturnAvatars(float duration) {
		// Covers every registered avatar, not just those last centred.
		foreach (KeyValuePair<int, Avatar> kvp in _avatars) {
			MoveAvatar(kvp.Key, _prevPos[kvp.Key].localPosition, duration);
			ScaleAvatar(kvp.Key, _prevPos[kvp.Key].localScale, duration);
		}
	}

	public void MoveAvatar(CobraPlayer player, Vector3 pos, float duration) {
		MoveAvatar(player.Id(), pos, duration);
	}

	public void MoveAvatar(int id, Vector3 pos, float duration) {
		_avatars[id].gameObject.MoveTo(pos, 0.0f, duration, true);
	}

	public void ScaleAvatar(CobraPlayer player, Vector3 scale, float duration) {
		ScaleAvatar(player.Id(), scale, duration);
	}

	public void ScaleAvatar(int id, Vector3 scale, float duration) {
		_avatars[id].gameObject.ScaleTo(scale, 0f, duration);
	}
}

}
