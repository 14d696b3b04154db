using System.Collections.Generic;
using MelroBex;
using MelroBex.Handlers;
using MelroBex.Handlers.Element;
using Revit.SDK.Samples.GeometryAPIExtensions.CS;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using TalriTor.Common;
using TalriTor.Addon.Element;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Analysis;
using Newtonsoft.Json.Linq;
using Autodesk.Revit.DB.Architecture;
using ObjectComparer.Comparers;
using Autodesk.Revit.DB.Electrical;

namespace TalriTor.Addon
{
    /// <summary>
    /// Element handler that runs each request through RevitEvent and hands out wall, floor and roof
    /// handlers that share this instance and its attribute handler.
    /// </summary>
    class ElementHandler : MelroBex.Handlers.Element.ElementHandler
    {
        private AttributeHandler attributeHandler;

        private UIApplication bs;
        public UIApplication App
        {
            get { return this.bs; }
            set { this.bs = value; }
        }

        public ElementHandler(AttributeHandler attributeHandler)
        {
            this.attributeHandler = attributeHandler;
        }

        public override void HandleElement(MelroBex.Handlers.ElementType elementType, string elementId, Dictionary<string, string> parameters, HTTPJsonRequestCallback callback)
        {
            // The base handling runs inside the callback given to RevitEvent.Raise, so App is set
            // from that callback's argument just before it is read; outside that callback App can
            // be null or stale.
            RevitEvent.Raise(app => { App = app; base.HandleElement(elementType, elementId, parameters, callback); });
        }

        public override void HandleElements(MelroBex.Handlers.ElementType elementType, Dictionary<string, string> parameters, HTTPJsonRequestCallback callback)
        {
            // Same rule as for a single element: App is assigned inside the raised callback before
            // the base handles the whole batch.
            RevitEvent.Raise(app => { App = app; base.HandleElements(elementType, parameters, callback); });
        }

        public override IWallHandler GetWallHandler()
        {
            return new WallHandler(this, attributeHandler);
        }

        /// <summary>
        /// Slab requests are served by the floor handler.
        /// </summary>
        public override ISlabHandler GetSlabHandler()
        {
            return new FloorHandler(this, attributeHandler);
        }

        public override IRoofHandler GetRoofHandler()
        {
            return new RoofHandler(this, attributeHandler);
        }
    }
}
