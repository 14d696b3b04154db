using System.Collections.Generic;

namespace MelroBex.Handlers
{
    /// <summary>
    /// Implementations report which element types they accept; handle calls should only receive
    /// those types.
    /// </summary>
    public interface IElementHandler
    {
        ISet<ElementType> GetSupportedElements();

        void HandleElements(ElementType attributeType, Dictionary<string, string> paramters, HTTPJsonRequestCallback callback);

        void HandleElement(ElementType attributeType, string attributeId, Dictionary<string, string> paramters, HTTPJsonRequestCallback callback);
    }
}
