/*
 * Declares a keyboard callback type that takes no arguments and returns nothing.
 */
namespace Jalvanor.Thylacine.Commons.View
{
  public delegate void KeyboardCallback();

}
