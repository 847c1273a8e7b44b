/*
 * A RandomActor built with null as its only base argument.
 */
namespace JalvaNor.Cobra.Game.Controller{
	public class DummyActor : RandomActor{

		public DummyActor() : base(null) {
		}
	}
}
