/*
 * Shows one catalog cell. SetData binds a game, or null for a blank padding cell, which hides the
 * title and favorite toggle and disables selection. The cell image loads asynchronously. Turning
 * the selection toggle on raises OnClick with the bound game, and the favorite toggle writes to
 * GameManager. The background alpha reflects whether the cell is selected, empty or a favorite.
 */
using UnityEngine;
using UnityEngine.UI;
using JalvaNor.Cobra.Core.Model;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;

public class FullCatalogGameView : MonoBehaviour {
	
	public delegate void OnClickHandler(BulldogThemeGame game);

	#pragma warning disable 67
	public event OnClickHandler OnClick;
	#pragma warning restore 67

	[SerializeField]
	private EarlyAccessView earlyAccessView;
	[SerializeField]
	private Image backgroundImage;
	[SerializeField]
	private RawImage gameImage;
	[SerializeField]
	private LocalizedUIText title;
	[SerializeField]
	private Toggle favoriteToggle;

	private BulldogThemeGame game;
	private bool selected;
	private bool ignoreEvents;

	public void SetData(BulldogThemeGame game) {
		this.game = game;

		bool showData = game != null;
		
		title.gameObject.SetActive (showData);
		// The image stays hidden until a texture exists. A texture left from an earlier binding is
		// shown until the new one arrives.
		gameImage.gameObject.SetActive (false);
		
		GetComponent<Toggle>().interactable = showData;
		favoriteToggle.transform.parent.gameObject.SetActive (showData);

		if (showData) {
			title.Key = game.Name;

			// Setting isOn raises OnFavoriteValueChanged, and this flag stops that from writing
			// the stored value back.
			this.ignoreEvents = true;
			favoriteToggle.isOn = GameManager.Singleton.IsFavoriteGame (game.Key);
			this.ignoreEvents = false;

			gameImage.gameObject.SetActive(this.gameImage.texture != null);
			
			game.GetCatalogGameImage((Texture2D tex) => {
				// The image arrives later; this check skips it when the view has been destroyed or
				// given another game in the meantime.
				if (this.gameImage != null && this.game == game) {
					this.gameImage.texture = tex;
					this.gameImage.gameObject.SetActive(true);
					var fitter = gameImage.GetComponent<AspectRatioFitter>();
					// Keeps the picture's shape, so a 512×256 texture gives a ratio of 2.0.
					fitter.aspectRatio = 1.0f * tex.width / tex.height;
				}
			});
		}
		UpdateBackgroundAlpha (false);
		this.earlyAccessView.SetData (game);
	}
	
	public void OnValueChanged(bool selected) 
	{
		Debug.Log (selected);
		// Only turning the toggle on raises the click. Turning it off does nothing.
		if (selected && OnClick != null) 
		{
			MonoSingleton<AudioManager>.Instance.ChannelInterface.Play ("Sounds/tournament/tile_click");
			OnClick (game);
		}
	}

	public void OnFavoriteValueChanged(bool favorite) 
	{
		Debug.Log (favorite);
		if (this.ignoreEvents)
			return;

		GameManager.Singleton.SetGameFavorite (game.Key, favorite);
		// Re-applies the stored selection so that a change of favorite does not drop the
		// highlight.
		UpdateBackgroundAlpha (this.selected);
	}

	public void UpdateBackgroundAlpha(bool selected) 
	{
		this.selected = selected;
		Color color = Color.white;
		// The order decides which state wins: selected gives 110, empty gives 15, favorite gives
		// 70 and any other cell gives 25, each out of 255.
		if (selected) 
		{
			color.a = 110f/255f;
		}
		else if (game == null) 
		{
			color.a = 15f/255f;
		}
		else if (GameManager.Singleton.IsFavoriteGame (game.Key)) 
		{
			color.a = 70f/255f;
		} 
		else 
		{
			color.a = 25f/255f;
		}
		backgroundImage.color = color;
	}



}
