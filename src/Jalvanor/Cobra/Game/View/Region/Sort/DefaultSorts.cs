/*
 * Gives each built-in sort a shared string key, including one that keeps the current order and one
 * for random order.
 */
namespace JalvaNor.Cobra.Game.View.Region.Sort
{
  public static class DefaultSorts
  {
    public const string NO_SORT = "no_sort";
    public const string SUIT = "suit";
    public const string SUIT_RANK = "suit_rank";
    public const string RANK_SUIT = "rank_suit";
    public const string RANK = "rank";
    public const string RANDOM = "random";
  }

}
