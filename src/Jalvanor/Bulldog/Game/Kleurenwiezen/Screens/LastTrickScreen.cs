/*
 * An empty BaseScreen subclass that keeps all of the base behaviour.
 */
using JalvaNor.Bulldog.Game.Kleurenwiezen.Model;

namespace JalvaNor.Bulldog.Game.Kleurenwiezen.Screens
{
    public class LastTrickScreen : BaseScreen
    {
    }
}
