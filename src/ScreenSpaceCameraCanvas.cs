/*
 * Points its Canvas at the scene's main camera each time a level loads, so a canvas that survives
 * scene changes follows the new camera. Both components are cached in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Canvas))]
[RequireComponent(typeof(CanvasScaler))]
public class ScreenSpaceCameraCanvas : MonoBehaviour
{
  private Canvas _canvas = null;
  private CanvasScaler _canvasScaler = null;

  private void Awake ()
  {
    _canvas = GetComponent<Canvas>();
    _canvasScaler = GetComponent<CanvasScaler>();
  }

  private void Start ()
  {
  }

  private void OnLevelWasLoaded (int level)
  {
    _canvas.worldCamera = Camera.main; 
  }
}
