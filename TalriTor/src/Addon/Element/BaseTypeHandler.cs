/*
 * Shared base for the wall, floor and roof handlers, holding the owning element handler (through
 * which they reach the active Revit document), an attribute handler and a layer cache.
 */
using MelroBex.Handlers.Element;
using System.Collections.Generic;

namespace TalriTor.Addon.Element
{
    class BaseTypeHandler
    {
        protected readonly ElementHandler baseHandler;
        protected readonly AttributeHandler attributeHandler;

        protected Dictionary<string, ElementHandler.LayersQuantities> CachedLayers = new Dictionary<string, ElementHandler.LayersQuantities>();

        public BaseTypeHandler(ElementHandler baseHandler, AttributeHandler attributeHandler)
        {
            this.baseHandler = baseHandler;
            this.attributeHandler = attributeHandler;
        }
    }
}
