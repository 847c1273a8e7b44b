/*
 * Declares a predicate that takes the elapsed seconds and reports whether its condition holds.
 */
namespace Jalvanor.Thylacine.Commons.Util
{
  public delegate bool Condition (float elapsedSeconds);
}
