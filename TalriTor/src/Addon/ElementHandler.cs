/*
 * Adapts the shared element handler to Revit. Single-element and multi-element requests are passed
 * to Common.RevitEvent.Raise, and the base handling runs inside that callback. This handler also
 * makes the wall, floor and roof handlers, passing itself so they can read the document.
 */
using Autodesk.Revit.UI;
using MelroBex.Handlers;
using MelroBex.Handlers.Element;
using System.Collections.Generic;

namespace TalriTor.Addon
{
    class ElementHandler : MelroBex.Handlers.Element.ElementHandler
    {
        public UIApplication App { get; set; }
        private AttributeHandler attributeHandler;

        public ElementHandler(AttributeHandler attributeHandler)
        {
            this.attributeHandler = attributeHandler;
        }

        public override void HandleElement(ElementType elementType, string elementId, Dictionary<string, string> parameters, HTTPJsonRequestCallback callback)
        {
            Common.RevitEvent.Raise((app) =>
            {
                // App is set from the callback's argument before the base handling runs, because
                // the type handlers read the active document through App.
                App = app;
                base.HandleElement(elementType, elementId, parameters, callback);
            });
        }

        public override void HandleElements(ElementType elementType, Dictionary<string, string> parameters, HTTPJsonRequestCallback callback)
        {
            Common.RevitEvent.Raise((app) =>
            {
                App = app;
                base.HandleElements(elementType, parameters, callback);
            });
        }

        /// <summary>
        /// The base constructor calls these once, so each handler, with its layer cache, lasts as
        /// long as this ElementHandler.
        /// </summary>
        public override IWallHandler GetWallHandler()
        {
            return new Element.WallHandler(this, attributeHandler);
        }

        public override ISlabHandler GetSlabHandler()
        {
            return new Element.FloorHandler(this, attributeHandler);
        }

        public override IRoofHandler GetRoofHandler()
        {
            return new Element.RoofHandler(this, attributeHandler);
        }
    }
}
