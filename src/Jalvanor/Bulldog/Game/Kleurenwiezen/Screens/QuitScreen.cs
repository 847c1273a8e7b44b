/*
 * An empty BaseScreen subclass that keeps all of the base behaviour.
 */
namespace JalvaNor.Bulldog.Game.Kleurenwiezen.Screens
{
    public class QuitScreen : BaseScreen
    {
    }
}
