using System.Threading.Tasks;

namespace BraveVel
{
    /// <summary>
    /// The access token the online service asks for with each request.
    /// </summary>
    public static class HistoryAuth
    {
        private class TokenResponse
        {
            public class Res
            {
                public string token { get; set; }
            }

            public string status { get; set; }
            public Res res { get; set; }
        }

        /// <summary>
        /// Asks the service for a token; null when it gives none.
        /// </summary>
        public static async Task<string> Token()
        {
            string body = await new HttpUtil().PostAsync(Constants.TokenURL, "{}", null).ConfigureAwait(false);
            TokenResponse response = JsonUtil.ParseString<TokenResponse>(body);
            if (response == null || response.status != "Y" || response.res == null)
            {
                return null;
            }
            return response.res.token;
        }
    }
}
