/*
 * Lets Graph clients built through Azure.Core authenticate with a token string obtained elsewhere;
 * the credential does no refreshing of its own.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Azure.Core;

namespace MacMBoxExport
{
    /// <summary>
    /// Hands a Graph client the access token it was made with.
    /// </summary>
    public class CustomTokenCredential : TokenCredential
    {
        private readonly string accessToken;

        public CustomTokenCredential(string accessToken)
        {
            this.accessToken = accessToken;
        }

        public override AccessToken GetToken(TokenRequestContext requestContext, CancellationToken cancellationToken)
        {
            // The expiry is always one hour from the call, so every new request gets the same
            // string again. An expired token shows up only as a rejected request.
            return new AccessToken(accessToken, DateTimeOffset.UtcNow.AddHours(1));
        }

        public override ValueTask<AccessToken> GetTokenAsync(TokenRequestContext requestContext, CancellationToken cancellationToken)
        {
            return new ValueTask<AccessToken>(GetToken(requestContext, cancellationToken));
        }
    }
}
