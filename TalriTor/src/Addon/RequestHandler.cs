using MelroBex;
using MelroBex.Handlers;
using MelroBex.Handlers.Attribute;
using MelroBex.Handlers.Element;
using TalriTor.Generator;

namespace TalriTor.Addon
{
    /// <summary>
    /// Gives the shared request handler this add-in's wind-load and element services.
    /// </summary>
    class RequestHandler : RequestsHandler
    {
        AttributeHandler attributeHandler;
        public RequestHandler(HTTPServer server, AttributeHandler attributeHandler) : base(server)
        {
            this.attributeHandler = attributeHandler;
        }

        /// <summary>
        /// The base constructor calls this once; the generator keeps no state between requests.
        /// </summary>
        protected override IWindLoadHandler GetWindLoadHandler()
        {
            return new WindLoadGenerator();
        }

        /// <summary>
        /// The base constructor calls this before this class's constructor has set attributeHandler,
        /// so the element handler is given null.
        /// </summary>
        protected override IElementHandler GetElementHandler()
        {
            return new ElementHandler(this.attributeHandler);
        }
    }
}
