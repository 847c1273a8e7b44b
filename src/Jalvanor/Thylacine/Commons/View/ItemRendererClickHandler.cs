/*
 * Declares the click callback for an accordion menu item renderer, passing the sender along.
 */
namespace Jalvanor.Thylacine.Commons.View
{
  public delegate void ItemRendererClickHandler(object sender, AccordionMenuItemRenderer renderer);
}
