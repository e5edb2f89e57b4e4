/*
 * Outcomes of checking an access token, each with a readable Description.
 */
using System.ComponentModel;

namespace Mapbox.Tokens {
    public enum MapboxTokenStatus {
        [Description("The token is valid and active")]
        TokenValid = 0,
        [Description("the token can not be parsed")]
        TokenMalformed = 1,
        [Description("the signature for the token does not validate")]
        TokenInvalid = 2,
        [Description("the token was temporary and expired")]
        TokenExpired = 3,
        [Description("the token's authorization has been revoked")]
        TokenRevoked = 4,
        /// <summary>
        /// The only member without a Description, naming the state before any status is set.
        /// </summary>
        StatusNotYetSet = 5
    }
}
