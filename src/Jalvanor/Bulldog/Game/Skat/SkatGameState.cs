using System;
using JalvaNor.Cobra.Core.Model;

namespace JalvaNor.Bulldog.Game.Skat
{
	/// <summary>
	/// Holds the seat roles and phase flags for one game; the phase flags are switched only by the
	/// Start and Reset methods below.
	/// </summary>
	public class SkatGameState
	{
		public const string FOREHAND = "ForeHand";
		public const string MIDDLEHAND = "MiddleHand";
		public const string REARHAND = "RearHand";

		/// <summary>
		/// Returns true if the bidding phase has started.
		/// </summary>
		/// <value><c>true</c> if bidding has begun; otherwise, <c>false</c>.</value>
		public bool BiddingHasBegun { get; private set; }

		/// <summary>
		/// Returns true if the bidding phase is over, and the winning player is currently taking the skat.
		/// </summary>
		/// <value><c>true</c> if skat being taken; otherwise, <c>false</c>.</value>
		public bool SkatBeingTaken { get; private set; }

		/// <summary>
		/// Returns true if the play phase has started.
		/// </summary>
		/// <value><c>true</c> if play has begun; otherwise, <c>false</c>.</value>
		public bool PlayHasBegun { get; private set; }

		/// <summary>
		/// Reference to the player sitting front of the dealer.
		/// </summary>
		/// <value>The fore hand.</value>
		public CobraPlayer ForeHand { get; private set; }

		/// <summary>
		/// Reference to the player sitting in the middle between the two other players.
		/// </summary>
		/// <value>The middle hand.</value>
		public CobraPlayer MiddleHand { get; private set; }

		/// <summary>
		/// Reference to the dealer
		/// </summary>
		/// <value>The rear hand.</value>
		public CobraPlayer RearHand { get; private set; }

		/// <summary>
		/// Returns true if fore hand has pressed pass in the current round of bidding.
		/// </summary>
		/// <value><c>true</c> if fore hand passed; otherwise, <c>false</c>.</value>
		public bool ForeHandPassed { get; private set; }

		/// <summary>
		/// Returns true if middle hand has pressed pass in the current round of bidding.
		/// </summary>
		/// <value><c>true</c> if middle hand passed; otherwise, <c>false</c>.</value>
		public bool MiddleHandPassed { get; private set; }

		/// <summary>
		/// Returns true if rear hand has pressed pass in the current round of bidding.
		/// </summary>
		/// <value><c>true</c> if rear hand passed; otherwise, <c>false</c>.</value>
		public bool RearHandPassed { get; private set; }

		/// <summary>
		/// Returns true if fore hand has specified a min bidding value in the current round of bidding.
		/// </summary>
		/// <value><c>true</c> if fore hand bidded; otherwise, <c>false</c>.</value>
		public bool ForeHandBidded { get; private set; }

		/// <summary>
		/// Returns true if middle hand has specified a min bidding value in the current round of bidding.
		/// </summary>
		/// <value><c>true</c> if middle hand bidded; otherwise, <c>false</c>.</value>
		public bool MiddleHandBidded { get; private set; }

		/// <summary>
		/// Returns true if rear hand has specified a min bidding value in the current round of bidding.
		/// </summary>
		/// <value><c>true</c> if rear hand bidded; otherwise, <c>false</c>.</value>
		public bool RearHandBidded { get; private set; }

		/// <summary>
		/// Creates a new instance of SkatGameState
		/// </summary>
		public SkatGameState()
		{
			
		}

		/// <summary>
		/// Replaces the dealer with a new one
		/// <param name="player">The player that will be the new dealer</param>
		/// </summary>
		public void ChangeDealer(CobraPlayer player)
		{
			// The dealer is always rear hand; the other two roles follow from the dealer's index
			// in the room's player list.
			RearHand = player;
			// IndexOf gives -1 if the player is not in the room, which would make fore hand index
			// 0 and middle hand index 1.
			int dealerIndex = GameManager.Singleton.CurrentRoom.Players.IndexOf(player);
			// Modulo wraps the seat order, so with three players and the dealer at index 2, fore
			// hand is index 0 and middle hand index 1.
			ForeHand = GameManager.Singleton.CurrentRoom.Players[(dealerIndex + 1) % GameManager.Singleton.CurrentRoom.Players.Count];
			MiddleHand = GameManager.Singleton.CurrentRoom.Players[(dealerIndex + 2) % GameManager.Singleton.CurrentRoom.Players.Count];
		}

		public void StartBidding()
		{
			BiddingHasBegun = true;
		}

		/// <summary>
		/// Sets the bidding state of fore hand.
		/// </summary>
		/// <param name="bidded">If set to <c>true</c> the fore hand has already specified a min bidding value.</param>
		/// <param name="passed">If set to <c>true</c> the fore hand has already pressed pass in the current round of bidding.</param>
		public void SetForeHandState(bool bidded, bool passed)
		{
			this.ForeHandBidded = bidded;
			this.ForeHandPassed = passed;
		}

		/// <summary>
		/// Sets the bidding state of middle hand.
		/// </summary>
		/// <param name="bidded">If set to <c>true</c> the middle hand has already specified a min bidding value.</param>
		/// <param name="passed">If set to <c>true</c> the middle hand has already pressed pass in the current round of bidding.</param>
		public void SetMiddleHandState(bool bidded, bool passed)
		{
			this.MiddleHandBidded = bidded;
			this.MiddleHandPassed = passed;
		}

		/// <summary>
		/// Sets the bidding state of rear hand.
		/// </summary>
		/// <param name="bidded">If set to <c>true</c> the rear hand has already specified a min bidding value.</param>
		/// <param name="passed">If set to <c>true</c> the rear hand already pressed pass in the current round of bidding.</param>
		public void SetRearHandState(bool bidded, bool passed)
		{
			this.RearHandBidded = bidded;
			this.RearHandPassed = passed;
		}

		/// <summary>
		/// When called, BiddingHasBegun is set false, and SkatBeingTaken to true.
		/// </summary>
		public void StartTakingSkat()
		{
			// Clears all three flags together so exactly one phase is active after the call.
			this.BiddingHasBegun = false;
			this.SkatBeingTaken = true;
			this.PlayHasBegun = false;
		}

		/// <summary>
		/// When called, BiddingHasBegun is set false, SkatBeingTaken to false and PlayHasBegun to true.
		/// </summary>
		public void StartPlaying()
		{
			// Same pattern as StartTakingSkat: exactly one phase flag is true afterwards.
			this.BiddingHasBegun = false;
			this.SkatBeingTaken = false;
			this.PlayHasBegun = true;
		}

		/// <summary>
		/// When called, a new round of bidding is started.
		/// Internally, BiddingHasBegun and PlayHasBegun is set to false. The passing and bidding state of all hands is reset.
		/// </summary>
		public void Reset()
		{
			// SkatBeingTaken is not cleared here, so a reset during skat taking leaves that flag
			// set.
			BiddingHasBegun = false;
			PlayHasBegun = false;

			// Clears both the bid and pass flags for every hand so the new round starts with no
			// recorded actions.
			SetForeHandState(false, false);
			SetMiddleHandState(false, false);
			SetRearHandState(false, false);
		}

		/// <summary>
		/// Gets the role (ForeHand, MiddleHand or RearHand) of the given player. Throws an ArgumentException in case the player is not in this game.
		/// </summary>
		/// <returns>The role (ForeHand, MiddleHand or RearHand) of the given player.</returns>
		/// <param name="player">The player to find the role for.</param>
		public String GetRole(CobraPlayer player)
		{
			// Players are compared by Id rather than by reference, so a reconnected player object
			// with the same Id still matches its seat.
			if (player.Id() == this.ForeHand.Id())
				return FOREHAND;
			if (player.Id() == this.MiddleHand.Id())
				return MIDDLEHAND;
			if (player.Id() == this.RearHand.Id())
				return REARHAND;

			// Reached only when the Id matches none of the three seats; ChangeDealer must have run
			// first or the role references are null.
			throw new System.ArgumentException("the player you asked the role of isn't in this game.");
		}

		/// <summary>
		/// Replaces a specific player in the current game (used in socket reconnecting).
		/// </summary>
		/// <param name="oldPlayer">the player you wish to replace.</param>
		/// <param name="newPlayer">the player you wish to insert.</param>
		public void ReplacePlayer (CobraPlayer oldPlayer, CobraPlayer newPlayer){

			// Looking up the role first means an unknown old player throws before any seat is
			// changed.
			String player = GetRole(oldPlayer);
			this.Log ("ReplacePlayer: role old player: " + player);

			// GetRole only returns these three constants, so exactly one case always applies.
			switch (player) {
			case SkatGameState.FOREHAND:
				this.ForeHand = newPlayer;
				break;
			case SkatGameState.MIDDLEHAND:
				this.MiddleHand = newPlayer;
				break;
			case SkatGameState.REARHAND:
				this.RearHand = newPlayer;
				break;
			}
		}

		private void Log(string message)
		{
			bool canLog = true;
			if (canLog)
				DebugConsole.Log(message);
		}
	}
}
