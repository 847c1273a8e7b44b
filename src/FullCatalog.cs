/*
 * Shows the active theme's games in a paged grid of 12 cells per page, with a search by name.
 * Start remembers the current game key, clears the current game and registers the grid callbacks.
 * The cell count is rounded up to whole pages, each cell is bound to a game or left blank, and the
 * remembered game is highlighted. Binding the last game's cell snaps the grid to that game's page.
 * MoveInComplete copies the game list and initialises the grid. Search input is debounced for one
 * second and then filters on the lowercased localized names.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalvanor.Thylacine.Commons.Managers;
using TMPro;
using Jalvanor.Thylacine.Commons.View;
using System.Collections;

public class FullCatalog : BaseScene {

    [Header("Fullcatalog fields")]
    [SerializeField]
    private PagingIndicator pagingIndicator;
    [SerializeField]
    private UIPickerView catalog;
	[SerializeField]
	private TMP_InputField searchText;

	private List<BulldogThemeGame> visibleGames;
	private Coroutine searchRoutine;
	private string previousGameKey;
	private int previousGameIndex = -1;
    /// <summary>
    /// Looks the component up again on every access.
    /// </summary>
    private DragSnapper dragSnapper {
        get {
            return catalog.ScrollRect.GetComponent<DragSnapper>();
        }
    }
    
    protected override void Start()
    {
		base.Start();

		this.previousGameKey = GameManager.Singleton.CurrentGameKey;
		GameManager.Singleton.ClearCurrentGame ();

        this.catalog.OnNumberOfRectTransforms += (UIGridView uiGridView) =>
        {
            // Pads to whole pages. For example, 13 games give 24 cells and 0 games give 12.
            return GetCellCount(this.visibleGames.Count, 12);
        };

        catalog.OnRectTransformAtIndex += (UIGridView uiGridView, RectTransform rt, int index) =>
        {
			int columnCont = GetColumnCount(this.visibleGames.Count, 12);
            FullCatalogGameView go = rt.GetComponent<FullCatalogGameView>();
            // Removing the handler before adding it stops a reused cell from firing the click
            // twice.
            go.OnClick -= CatalogGameItemClick;
            go.OnClick += CatalogGameItemClick;
			go.UpdateBackgroundAlpha (false);
			if (index < this.visibleGames.Count)
            {
				go.SetData (this.visibleGames[index]);
				// The highlight is applied only when there is more than one page. With 10 games
				// the single page shows no highlight.
				if (this.previousGameKey != null && columnCont > 1)
				{
					if (this.visibleGames[index].Key == this.previousGameKey)
					{
						this.previousGameIndex = index;
						go.UpdateBackgroundAlpha (true);
					}
				}
            }
            else
            {
				go.SetData (null);
            }
			if (index == this.visibleGames.Count - 1)
			{
				// FindIndex returns -1 when the remembered key is null or missing. Integer
				// division then gives page 0, and index 25 gives page 2.
				this.previousGameIndex = this.visibleGames.FindIndex (g => g.Key == this.previousGameKey);
				int previousButtonColumn = (int)this.previousGameIndex / 12;
				this.pagingIndicator.CurrentPage = previousButtonColumn;
				this.StartCoroutine(SetCatalogIndex(this.dragSnapper, previousButtonColumn));
			}
            // These lines run for every bound cell, after the block above, so CurrentPage ends at
            // 1 until OnSnapped reports a column.
            this.dragSnapper.itemCount = columnCont;
			this.pagingIndicator.NumPages = columnCont;
			this.pagingIndicator.CurrentPage = 1;
        };

		this.dragSnapper.OnSnapped += (int column) =>
        {
			// Turns the zero-based column from the snapper into a one-based page.
			this.pagingIndicator.CurrentPage = column+1;
		};

        this.catalog.TypeOfToggle = typeof(FullCatalogGameView);
    }

    protected override void MoveInComplete()
    {
        this.visibleGames = new List<BulldogThemeGame>(ThemeManager.Singleton.ActiveTheme.Games);
        this.catalog.Init();
    }

	protected override void OnDestroy()
	{
		base.OnDestroy ();
		if (this.searchRoutine != null) 
		{
			StopCoroutine (this.searchRoutine);
		}
	}
    
	public void SearchChanged() 
	{
		if (this.searchRoutine != null) {
			StopCoroutine (this.searchRoutine);
		}
		// Stopping the pending search restarts its one-second wait, so only the last change in a
		// burst of typing filters the list.
		this.searchRoutine = StartCoroutine (HandleSearch (this.searchText.text.ToLower ()));
	}

	private IEnumerator HandleSearch(string value) {
		yield return new WaitForSeconds (1.0f);

		// The value passed in is the result of ToLower, so here it is empty rather than null, and
		// the full list is restored.
		if (value == null || value == string.Empty) {
			 
			this.visibleGames = new List<BulldogThemeGame> (ThemeManager.Singleton.ActiveTheme.Games);
		} else {

			this.visibleGames = new List<BulldogThemeGame>();

			BulldogTheme bt = ThemeManager.Singleton.ActiveTheme;
			foreach (BulldogThemeGame game in bt.Games)
			{
				// The match is a substring of the localized name, so "ca" finds every game whose
				// name contains "ca".
				string name = LanguageManager.Singleton.GetValue (game.Name).ToLower ();
				if (name.Contains (value))
				{
					this.visibleGames.Add (game);
				}
			}
		}

		this.catalog.RefreshData();
	}

	private IEnumerator SetCatalogIndex(DragSnapper snapper, int index)
	{
		// Delays the snap for 0.2 seconds after the last cell is bound.
		yield return new WaitForSeconds (0.2f);
		snapper.Index = index;
	}

	public void CatalogGameItemClick(BulldogThemeGame game) 
	{
		GameManager.Singleton.SetCurrentGameByKey (game.Key);
		LoadGameDashBoard();
	}
	
	public void LoadGameDashBoard()
	{
		MoveOutAndInvoke ("GameDashboardClickTweenComplete");
	}
	
	private void GameDashboardClickTweenComplete()
	{
		BulldogAppManager.Singleton.LoadScene ("Game_Dashboard");
	}
	
	private int GetCellCount(int numGames, int cellsPerScreen) {
		if (numGames == 0)
		{
			numGames = cellsPerScreen;
		}
		
		// Rounds up to the next multiple, for example 13 to 24.
		while (numGames % cellsPerScreen != 0) {
			numGames ++;
		}
		
		return numGames;
	}
	
	private int GetColumnCount(int numGames, int cellsPerScreen) {
		numGames = GetCellCount (numGames, cellsPerScreen);
		// With a single argument, Max returns it unchanged, so the result is cells divided by 12.
		// For example, 24 cells give 2 pages.
		return (int)Mathf.Max ((float)numGames / cellsPerScreen);
	}
}
