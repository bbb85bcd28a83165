using System.Configuration;
using System.Net.Http;

namespace Infrastructure.Core.SharedDomain.Voice.SpeechApi
{
    /// <summary>
    /// Exchanges the speech service key for an access token, at the address of the
    /// SpeechApi:TokenUri setting.
    /// </summary>
    public class Authentication
    {
        private static readonly string AccessUri = ConfigurationManager.AppSettings["SpeechApi:TokenUri"] ?? "https://api.cognitive.microsoft.com/sts/v1.0/issueToken";

        private readonly string apiKey;

        public Authentication(string apiKey)
        {
            this.apiKey = apiKey;
        }

        /// <summary>
        /// Throws HttpRequestException when the service refuses the key.
        /// </summary>
        public string GetAccessToken()
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Ocp-Apim-Subscription-Key", apiKey);
                var response = client.PostAsync(AccessUri, new StringContent(string.Empty)).Result;
                response.EnsureSuccessStatusCode();
                return response.Content.ReadAsStringAsync().Result;
            }
        }
    }
}
