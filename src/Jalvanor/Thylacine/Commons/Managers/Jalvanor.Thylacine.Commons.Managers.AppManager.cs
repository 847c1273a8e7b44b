using System;
using System.Collections.Generic;
using UnityEngine;

namespace Jalvanor.Thylacine.Commons.Managers
{
    /// <summary>
    /// Manages common tasks on the app
    /// </summary>
    public abstract class AppManager
    {
        public bool KioskMode = false;
        
        //Previous Scenes
        private List<string> _previousScenes = new List<string>();
        public List<string> PreviousScenes { get { return _previousScenes; } }
        
        //Initialised
        private bool _initialized = false;
        /// <summary>
        /// Setup for map resolution.
        /// </summary>
        public void Init(int orthoSize, int targetHeight)
        {
            if (!_initialized)
            {
                ResourceManager.Initialize(orthoSize, targetHeight);
                if(tk2dSystem.CurrentPlatform.Equals("2x"))
                {
                    ResourceManager.USE_RETINA = true;
                    _retina = true;
                }
                _initialized = true;
            }
        }

        /// <summary>
        /// Clears view history and set a new scene as the beginning.
        /// </summary>
        /// <param name="scene">View the app will return to.</param>
        public void ResetSceneHistory(string scene)
        {
            _previousScenes.Clear();
            _previousScenes.Add(scene);
        }
        
        /// <summary>
        /// Call this function to load another scene on the game. This function will push scenes on a stack to return to them by calling the function LoadPreviousScene
        /// </summary>
        /// <param name="scene">The scene to load</param>
        /// <param name="addToHistory">If set to <c>false</c>, the view wont be loaded on history. So the app will skip this when return to previous scene is called</param>
        public void LoadScene(string scene, bool addToHistory)
        {
            if (addToHistory)
                _previousScenes.Add(scene);

            Application.LoadLevel(scene);
        }

        /// <summary>
        /// Call this function to load another scene on the game. This function will push scenes on a stack to return to them by calling the function LoadPreviousScene
        /// </summary>
        /// <param name="scene">The scene to load</param>
        public void LoadScene(string scene)
        {
            LoadScene(scene, true);
        }
        
        /// <summary>
        /// Loads the previous scene.
        /// </summary>
        public void LoadPreviousScene()
        {
            LoadPreviousScene(-1);
        }
        
        /// <summary>
        /// Loads the scene the given number of steps back in the history.
        /// </summary>
        /// <param name="back">Back.</param>
        public void LoadPreviousScene(int back)
        {
            back = Mathf.Abs(back);
            if (_previousScenes.Count >= back + 1)
            {
                var previousScene = _previousScenes[(_previousScenes.Count - 1) - back];
                for (int i = 0; i <= back; i ++)
                    _previousScenes.RemoveAt(_previousScenes.Count - 1); //Remove the last added scene on the history
                LoadScene(previousScene);
            }
            else
            {
                Debug.Log("Not enough scenes in memory to load previous one.");
            }
        }

        /// <summary>
        /// Reloads the scene.
        /// </summary>
        public void ReloadScene()
        {
            Application.LoadLevel(Application.loadedLevel);
        }

        private static bool _retina = false;
        public static bool Retina
        {
            get { return _retina; }
        }

        /// <summary>
        /// Gets the current scene.
        /// </summary>
        /// <value>The current scene.</value>
        public string CurrentScene 
        { 
            get 
            { 
             if (_previousScenes.Count == 0)
                    _previousScenes.Add(Application.loadedLevelName); 
                return _previousScenes[_previousScenes.Count - 1]; 
            } 
        }
        
        /// <summary>
        /// Gets the previous scene.
        /// </summary>
        /// <value>The previous scene.</value>
        public string PreviousScene
        { 
            get
            { 
                while (_previousScenes.Count < 2)
                    _previousScenes.Add(Application.loadedLevelName); 
                return _previousScenes[_previousScenes.Count - 2]; 
            } 
        }
    }
}
