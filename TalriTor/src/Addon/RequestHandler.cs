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
        /// Each call creates a new generator, so no state is kept between requests.
        /// </summary>
        protected override IWindLoadHandler GetWindLoadHandler()
        {
            return new WindLoadGenerator();
        }

        /// <summary>
        /// Each element handler is given the same attribute handler passed to the constructor.
        /// </summary>
        protected override IElementHandler GetElementHandler()
        {
            return new ElementHandler(this.attributeHandler);
        }
    }
}
