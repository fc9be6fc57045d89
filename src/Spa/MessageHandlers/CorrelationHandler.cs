/*
 * Tags each outgoing request with a new random X-Correlation-Id header, unless the request already
 * has one, and then forwards it down the handler chain.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Spa.MessageHandlers
{
    public class CorrelationHandler : DelegatingHandler
    {
        public CorrelationHandler() : base() { }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Checking first keeps an ID set by a caller or an earlier handler, because Add would
            // append a second value.
            if (!request.Headers.Contains("X-Correlation-Id"))
            {
                request.Headers.Add("X-Correlation-Id", Guid.NewGuid().ToString());
            }

            return await base.SendAsync(request, cancellationToken);
        }
    }
}
