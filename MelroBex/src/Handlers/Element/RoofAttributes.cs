/*
 * Roof form of the shared structure attributes, adding no members.
 */
namespace MelroBex.Handlers.Element
{
    public class RoofAttributes : ElementHandler.StructureAttributes
    {
    }
}
