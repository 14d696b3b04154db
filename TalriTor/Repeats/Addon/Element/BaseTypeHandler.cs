/*
 * Keeps the element handler and attribute handler given at construction, plus a string-keyed cache
 * of layer quantities, all protected so that derived handler classes can share them.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Newtonsoft.Json.Linq;
using MelroBex.Json.Pset;
using MelroBex.Handlers.Element;
using Autodesk.Revit.DB.Architecture;
using TalriTor.Common;
using Autodesk.Revit.DB.Structure;
using MelroBex.Handlers;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace TalriTor.Addon.Element
{
    class BaseTypeHandler
    {
        protected readonly ElementHandler baseHandler;
        protected readonly AttributeHandler attributeHandler;
        /// <summary>
        /// Starts empty for each instance; nothing in this class reads or fills it, so what goes in
        /// it and for how long is left to derived code.
        /// </summary>
        protected Dictionary<string, MelroBex.Handlers.Element.ElementHandler.LayersQuantities> CachedLayers = new Dictionary<string, MelroBex.Handlers.Element.ElementHandler.LayersQuantities>();

        public BaseTypeHandler(ElementHandler baseHandler, AttributeHandler attributeHandler)
        {
            this.baseHandler = baseHandler;
            this.attributeHandler = attributeHandler;
        }
    }
}
