/*
 * Handler contract that reports its supported element types and then serves queries for all
 * elements of a type or for one element by id, replying through the passed callback instead of a
 * return value.
 */
using System.Collections.Generic;

namespace MelroBex.Handlers
{
    public interface IElementHandler
    {
        ISet<ElementType> GetSupportedElements();

        void HandleElements(ElementType elementType, Dictionary<string, string> parameters, HTTPJsonRequestCallback callback);

        void HandleElement(ElementType elementType, string elementId, Dictionary<string, string> parameters, HTTPJsonRequestCallback callback);
    }
}
