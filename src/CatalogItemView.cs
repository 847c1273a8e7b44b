/*
 * Fills a catalog card from a BulldogCatalogGame with its localized name, playtime, player count,
 * early-access state and an image that loads asynchronously through the active theme. SetData must
 * run before GetGameKey, which reads the stored game. OnItemClick passes this card to OnClick
 * subscribers.
 */
using UnityEngine;
using UnityEngine.UI;

public class CatalogItemView : MonoBehaviour {
    public delegate void OnClickHandler(CatalogItemView view);
    public EarlyAccessView earlyAccessView;
    public event OnClickHandler OnClick;
    public RawImage gameImage;
    public LocalizedUIText cardText;
    public LocalizedUIText playtimeText;
    public LocalizedUIText playersText;

    private BulldogCatalogGame game;

    public void SetData(BulldogCatalogGame game) {
        this.game = game;

        cardText.Key = game.Theme.Name;
        playtimeText.SetKey("dashboard.catalog.playtime", game.Theme.PlaytimeInMinutes.ToString());

        // Equal bounds show a single count, so 4 and 4 use the single key, while 2 and 6 use the
        // range key with both numbers.
        if (game.Theme.MaxPlayers == game.Theme.MinPlayers) {
            playersText.SetKey("dashboard.catalog.players", game.Theme.MinPlayers.ToString());
        } else {
            playersText.SetKey("dashboard.catalog.players.between", game.Theme.MinPlayers.ToString(), game.Theme.MaxPlayers.ToString());
        }

        // Hidden until a texture arrives, so the previous game's picture never shows meanwhile.
        gameImage.gameObject.SetActive(false);

        ThemeManager.Singleton.ActiveTheme.GetGame(game.Theme.Key).GetCatalogGameImage((tex) => {
            // The callback may run after this card is destroyed or given another game; the checks
            // then skip the update.
            if (gameImage != null && this.game == game) {
                gameImage.texture = tex;
                gameImage.gameObject.SetActive(true);

                if (gameImage.GetComponent<AspectRatioFitter> () != null) {
                    // 1f forces float division, so a 512x256 texture gives ratio 2 rather than an
                    // integer result.
                    gameImage.GetComponent<AspectRatioFitter> ().aspectRatio = 1f * tex.width / tex.height;
                }
            }
        }, null);

        earlyAccessView.SetData(game.Theme);
    }

    public void OnItemClick() {
        // Null when nobody subscribed.
        if (OnClick != null) {
            OnClick (this);
        }
    }

    public string GetGameKey() {
        return game.Theme.Key;
    }
}
