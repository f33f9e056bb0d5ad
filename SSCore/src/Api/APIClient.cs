using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Utilizr;
using Utilizr.Async;

namespace SSCore.Api
{
    /// <summary>
    /// Sends requests as HTTP + JSON to its base URL. An answer is {"Result": …} or {"Error": …}; a
    /// result is handed to the request, which stores it, and an error comes back in the response.
    /// A failed transport or an error status throws.
    /// </summary>
    public class APIClient
    {
        private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        internal static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };

        public string BaseUrl { get; }

        public APIClient() : this(Loadable<Config>.Instance.ApiBaseUrl)
        {
        }

        public APIClient(string baseUrl)
        {
            BaseUrl = baseUrl.TrimEnd('/') + "/";
        }

        public ApiResponse<T> ExecuteRequest<T>(ApiRequest<T> request)
        {
            using var message = new HttpRequestMessage(request.Method, BaseUrl + request.Path);
            if (request.Body != null)
                message.Content = JsonContent.Create(request.Body, options: JsonOptions);
            AddHeaders(message);

            using var response = _http.Send(message);
            using var reader = new StreamReader(response.Content.ReadAsStream());
            var text = reader.ReadToEnd();

            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"{request.Path}: {(int)response.StatusCode} {response.ReasonPhrase} {text}", null, response.StatusCode);

            var result = JsonSerializer.Deserialize<ApiResponse<T>>(text, JsonOptions);
            if (!string.IsNullOrEmpty(result.Error))
                return result;

            request.Client = this;
            request.OnSuccess(result.Result);
            return result;
        }

        public IAsyncResult BeginExecuteRequest<T>(ApiRequest<T> request, AsyncCallback callback = null)
        {
            return AsyncHelper<ApiResponse<T>>.BeginExecute(() => ExecuteRequest(request), callback);
        }

        public ApiResponse<T> EndExecuteRequest<T>(IAsyncResult asyncResult, ApiRequest<T> request)
        {
            return AsyncHelper<ApiResponse<T>>.EndExecute(asyncResult);
        }

        /// <summary>
        /// Sends the stored sign-in key, when there is one.
        /// </summary>
        protected virtual void AddHeaders(HttpRequestMessage message)
        {
            var key = Loadable<ApiCredentials>.Instance.ApiKey;
            if (!key.IsNullOrEmpty())
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", key);
        }
    }

    public abstract class ApiRequest<T>
    {
        public abstract string Path { get; }

        public virtual HttpMethod Method => HttpMethod.Get;

        public virtual object Body => null;

        /// <summary>
        /// The client that last completed this request.
        /// </summary>
        public APIClient Client { get; internal set; }

        /// <summary>
        /// Stores what the request fetched where its readers look for it.
        /// </summary>
        protected internal abstract void OnSuccess(T result);

        public IAsyncResult Execute(APIClient client)
        {
            return client.BeginExecuteRequest(this);
        }
    }

    public class ApiResponse<T>
    {
        public T Result { get; set; }
        public string Error { get; set; }
    }
}
