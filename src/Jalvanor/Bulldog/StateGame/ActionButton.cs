/*
 * A Unity button that shows one game action and passes clicks on to an interaction panel.
 * SetAction stores the action and panel, asks the panel for display info and applies it to the
 * title, icon and background. It then calls SetEnabled, which sets how faded the button looks and
 * whether it can be clicked. SetAction must run before any click, because Select uses the stored
 * panel and action.
 */
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Bulldog.StateGame
{
    public class ActionButton : MonoBehaviour
    {
        [SerializeField] private Image background;
        [SerializeField] private LocalizedUIText title;
        [SerializeField] private Image visual;

        private GameAction action;
        private IHumanInteraction iaPanel;

        /// <summary>
        /// The button's click selects this button's action.
        /// </summary>
        void Awake()
        {
            // Registered once on the button, so later SetAction calls change only what Select
            // sends, not the listener.
            GetComponent<Button>().onClick.AddListener(Select);
        }

        public void SetAction(GameAction act, IHumanInteraction panel, GameState currentState, GamePlayer player)
        {
            // Actions set through this overload start enabled.
            SetAction(act, panel, currentState, player, true);
        }

        public void SetAction(GameAction act, IHumanInteraction panel, GameState currentState, GamePlayer player, bool enabled)
        {
            action = act;
            iaPanel = panel;

            // The panel decides the label key, icon, colour type and whether a background is shown
            // for this action and state.
            var info = panel.GetButtonInfo(act, currentState, player);

            if (title != null)
            {
                title.Key = info.Name;
            }

            if (visual != null)
            {
                if (info.Sprite != null)
                {
                    visual.sprite = info.Sprite;
                }

                var skin = visual.GetComponent<SkinnableItem>();
                if (skin != null)
                {
                    skin.BaseColor = Color.white;
                    // UseSkin picks the accent colour, otherwise the text colour.
                    skin.Type = info.UseSkin ? SkinnableItem.ColorType.Accent : SkinnableItem.ColorType.Text;
                }
            }

            if (background != null && !info.UseBackground)
            {
                // This class only ever hides the background and does not show it again.
                background.gameObject.SetActive(false);
            }

            SetEnabled(enabled);
        }

        public void SetEnabled(bool enabled)
        {
            // The icon and title keep full alpha when enabled and a fixed lower alpha when
            // disabled, with their RGB left as it was.
            var f = enabled ? 1.0f : 0.54901963f;

            if (visual != null)
            {
                var skin = visual.GetComponent<SkinnableItem>();
                if (skin != null)
                {
                    var col = skin.ColorMultiplier;
                    col.a = f;
                    skin.ColorMultiplier = col;
                }
            }

            var btn = GetComponent<Button>();
            if (btn != null)
            {
                btn.interactable = enabled;
            }

            if (title != null)
            {
                var skin = title.GetComponent<SkinnableItem>();
                if (skin != null)
                {
                    var col = skin.ColorMultiplier;
                    col.a = f;
                    skin.ColorMultiplier = col;
                }
            }
        }

        public void Select()
        {
            iaPanel.SelectAction(action);
        }
    }
}
