// Stand-in for Revit's Autodesk.Revit.UI.Selection: the picked/selected elements of a UIDocument.
// Picking is answered by a hook a host can set; with no host, the current selection (or, when it is
// empty, every element the filter allows) is the answer.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType
    {
        Nothing = 0,
        Element = 1,
        Edge = 3,
        Face = 4,
    }

    public partial interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    public partial class Selection
    {
        /// <summary>
        /// Host hook answering a pick: (document, candidates the filter allows, prompt, several?) → chosen
        /// elements; an empty answer cancels the pick.
        /// </summary>
        public static Func<Document, IList<Element>, string, bool, IList<Element>> PickHook;

        private readonly UIDocument owner;
        private List<ElementId> selected = new List<ElementId>();

        internal Selection(UIDocument owner) { this.owner = owner; }

        public Reference PickObject(ObjectType objectType) => PickObject(objectType, null, "");
        public Reference PickObject(ObjectType objectType, string statusPrompt) => PickObject(objectType, null, statusPrompt);
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter) => PickObject(objectType, selectionFilter, "");
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt) => Pick(selectionFilter, statusPrompt, false).First();

        public IList<Reference> PickObjects(ObjectType objectType) => PickObjects(objectType, null, "");
        public IList<Reference> PickObjects(ObjectType objectType, string statusPrompt) => PickObjects(objectType, null, statusPrompt);
        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter) => PickObjects(objectType, selectionFilter, "");
        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt) => Pick(selectionFilter, statusPrompt, true);

        private IList<Reference> Pick(ISelectionFilter filter, string prompt, bool several)
        {
            List<Element> candidates = owner.Document.AllElements.Where(e => filter == null || filter.AllowElement(e)).ToList();
            IList<Element> chosen;
            if (PickHook != null)
            {
                chosen = PickHook(owner.Document, candidates, prompt, several) ?? new List<Element>();
            }
            else
            {
                List<Element> preselected = candidates.Where(e => selected.Contains(e.Id)).ToList();
                chosen = preselected.Count > 0 ? preselected : candidates;
                Console.WriteLine("{0}: {1} element(s) picked", prompt, several ? chosen.Count : Math.Min(1, chosen.Count));
            }
            if (chosen.Count == 0)
            {
                throw new Exceptions.OperationCanceledException("The user cancelled the pick.");
            }
            return (several ? chosen : chosen.Take(1)).Select(e => new Reference(e)).ToList();
        }
    }
}
