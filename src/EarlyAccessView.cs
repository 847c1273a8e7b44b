/*
 * Shows a localized beta tag, otherwise an early-access tag, for a flagged game; hides itself
 * otherwise.
 */
using UnityEngine;

public class EarlyAccessView : MonoBehaviour {

	[SerializeField]
	private LocalizedUIText text;

	public void SetData(BulldogThemeGame game){

		if(game != null && (game.Beta || game.EarlyAccess)){
			text.Key = game.Beta ? "catalog.beta" : "catalog.earlyaccess";
			gameObject.SetActive(true);
		}else{
			gameObject.SetActive(false);
		}
	}
}
