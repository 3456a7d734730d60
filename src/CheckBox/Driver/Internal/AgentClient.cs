using System;
using System.Net.Http;
using System.Text;
using CheckBox.Driver.Exceptions;
using CheckBox.FiscalDriver;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace CheckBox.Driver.Internal
{
    /// <summary>
    /// One cash register agent's local REST API: JSON in snake_case, no sign-in. A refusal throws
    /// AgentException with the agent's message; an agent that doesn't answer throws
    /// HttpRequestException.
    /// </summary>
    internal class AgentClient
    {
        private static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() },
            NullValueHandling = NullValueHandling.Ignore
        };
        private readonly HttpClient http;

        public AgentClient(string host, int port)
        {
            http = new HttpClient { BaseAddress = new Uri($"http://{host}:{port}/api/v1/") };
            http.DefaultRequestHeaders.Add("X-Client-Name", "CheckBox.FiscalDriver");
            http.DefaultRequestHeaders.Add("X-Client-Version", DriverInformations.Version);
        }

        public Uri Address => http.BaseAddress;

        public T Get<T>(string path) => JsonConvert.DeserializeObject<T>(Send(HttpMethod.Get, path, null), Json);

        public T Post<T>(string path, object body) => JsonConvert.DeserializeObject<T>(Post(path, body), Json);

        public string Get(string path) => Send(HttpMethod.Get, path, null);

        public string Post(string path, object body = null) => Send(HttpMethod.Post, path, body ?? new object());

        private string Send(HttpMethod method, string path, object body)
        {
            var request = new HttpRequestMessage(method, path);
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body, Json), Encoding.UTF8, "application/json");
            }
            using (var response = http.SendAsync(request).GetAwaiter().GetResult())
            {
                var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode) return text;
                string message;
                try
                {
                    var error = JObject.Parse(text);
                    message = error["detail"] == null ? (string)error["message"] : $"{error["message"]}: {error["detail"]}";
                }
                catch (JsonException)
                {
                    message = $"{(int)response.StatusCode} {response.ReasonPhrase} {text}";
                }
                throw new AgentException(message);
            }
        }
    }
}
