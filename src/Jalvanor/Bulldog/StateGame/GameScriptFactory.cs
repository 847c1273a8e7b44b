/*
 * Creates the game-mode script when the scene starts and wires it into the scene's UI. Start adds
 * a component of the type chosen in GameManager, hands it the containers, canvas and region
 * visuals, and listens for its load-complete and button-create requests. The avatar and custom
 * button containers stay hidden behind the loader until loading completes. Clicks on created
 * buttons and the Escape key both reach the script through ButtonPressed as string ids.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Bulldog.StateGame {
    /**
     * Component which builds the GameScript, based on the
     * Class defined in GameManager, configures all UI, button events...
     */
    public class GameScriptFactory : MonoBehaviour
    {
        [SerializeField]
        GameObject loader;
        [SerializeField]
        GameObject buttonPrefab;
        [SerializeField]
        GameObject avatarContainer;
        [SerializeField]
        GameObject customButtonsContainer;
        [SerializeField]
        Canvas canvas;
        [SerializeField]
        RectTransform regionVisuals;
        
        /**
         * Reference to the game script
         **/
        private BaseController game;

        void Start()
        {
            avatarContainer.SetActive(false);
            customButtonsContainer.SetActive(false);

            System.Type type = GameManager.Singleton.CurrentGame.ScriptType;
            if (type != null)
            {
                // AddComponent with a type that is not a BaseController still adds the component,
                // but the as-cast yields null.
                game = gameObject.AddComponent(type) as BaseController;
                if (game == null)
                {
                    DebugConsole.LogWarning("Created game script doesn't implement " + 
                        typeof(BaseController).Name + 
                        ", not all features of this scene will be supported.");
                    // Without a BaseController there is no OnLoadComplete to wait for, so the
                    // loader is removed right away.
                    HideLoader();
                }
                else
                {
                    game.avatarContainer = avatarContainer;
                    game.customButtonsContainer = customButtonsContainer;
                    game.canvas = canvas;
                    game.regionVisuals = regionVisuals;
                    game.OnLoadComplete += HideLoader;
                    game.OnRequestButtonCreate += CreateButton;
                }
            } else {
                throw new UnityException("Game script not defined in GameManager.");
            }
        }

        /**
         * Very bad idea to process keyboard events here,
         * should be done in a central element...
         * (but, hmm, I was lazy).
         */
        protected virtual void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Escape counts as the "quit" button only while no alert is showing, so it does
                // not act behind an open dialog.
                if (!UIAlertView.Singleton.Visible)
                {
                    ButtonPressed("quit");
                }
            }
        }

        /**
         * Relay button clicks to the actitve game-mode script 
         */
        public void ButtonPressed(string buttonId) {
            if(game != null){
                game.HandleButtonClicked(buttonId);
            }
        }
        /**
         * Hides the loading element.
         */
        private void HideLoader() {
            if (loader == null) {
                return;
            }
            avatarContainer.SetActive(true);
            customButtonsContainer.SetActive(true);
            loader.SetActive(false);
        }

        public void CreateButton(string buttonId, Sprite s)
        {

			GameObject go = Instantiate(buttonPrefab);
			// Parenting under the prefab's own parent places clones beside it; false keeps local
			// position and scale rather than world ones.
			go.transform.SetParent(buttonPrefab.transform.parent, false);
			go.transform.localScale = buttonPrefab.transform.localScale;
			Button button = go.GetComponent<Button>();
			// A fresh click event drops any listeners copied from the prefab, leaving only the
			// relay of this button's captured id.
			button.onClick = new Button.ButtonClickedEvent();
			button.onClick.AddListener( delegate { ButtonPressed(buttonId); } );

			Image img = go.GetComponent<Image>();
			img.sprite = s;
        }
    }
}
