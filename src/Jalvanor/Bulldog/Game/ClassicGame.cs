/*
 * Specialises BaseGame for the classic card game. CreateCardGameManager stores the result of
 * ClassicCardGameManager.Init in cgManager, which both the inherited CGManager and the typed
 * CCGManager return. ShowIcon converts a suit to its name through SuitHelper and shows it on the
 * player's avatar view.
 */
namespace JalvaNor.Bulldog.Game {
    using UnityEngine;
    using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
    using JalvaNor.Cobra.Core.Model;

    using Jalvanor.Thylacine.Commons.Util;
    using Jalvanor.Thylacine.Commons.Managers;

    using ClassicCardGameManager = JalvaNor.Cobra.Game.Manager.Classic.ClassicCardGameManager;
    using CGManager = JalvaNor.Cobra.Game.Manager.CardGameManager;
    using JalvaNor.Cobra.Core.Service;
    using JalvaNor.Cobra.Game.Model;

    public abstract class ClassicGame : BaseGame {

        protected ClassicCardGameManager cgManager;
        public override CGManager CGManager { get { return cgManager; } }
        public ClassicCardGameManager CCGManager { get { return cgManager; } }

        protected override void CreateCardGameManager() {
            cgManager = ClassicCardGameManager.Init();
        }

        /// <summary>
        /// Uses GetAvatar's result directly, so the player must have an avatar.
        /// </summary>
        protected virtual void ShowIcon(CobraPlayer player, SUIT suit) {
            Avatar avatar = GetAvatar(player);
            avatar.avatarView.SetIcon(SuitHelper.NameFromSuit(suit));
            avatar.avatarView.ShowIcon = true;
        }
    }
}
