/*
 * Concrete BaseToken that adds access and refresh token strings, both passed to its only
 * constructor. BaseToken's Equals ignores both strings.
 */
namespace CyveZo.XPlatform.CloudCommonData
{
    public class Token: BaseToken
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public Token(string accessToken, string refreshtoken)
        {
            AccessToken  = accessToken;
            RefreshToken = refreshtoken;
        }
    }
}
