using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace DalviRo.Licensing
{
    /// <summary>
    /// Posts JSON to the licence server and reads its answer. Every failure to get an answer (no
    /// server set, no connection, a timeout) comes back as an unreachable answer, never thrown;
    /// only the caller's own cancellation is thrown.
    /// </summary>
    internal sealed class LicenceServerClient
    {
        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        // One client for the process, as HttpClient is meant to be used; each request has its own
        // timeout instead.
        private static readonly HttpClient Http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly TimeSpan _timeout;

        public LicenceServerClient(TimeSpan timeout)
        {
            _timeout = timeout;
        }

        public async Task<ServerAnswer> PostAsync(string url, object body, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(url))
                return ServerAnswer.Unreachable("No licence server is set: " + LicensingOptions.ServerVariable + " names none.");

            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                return ServerAnswer.Unreachable("\"" + url + "\" is not an http or https address.");

            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                timeout.CancelAfter(_timeout);
                try
                {
                    using (var content = new StringContent(JsonSerializer.Serialize(body, Json), Encoding.UTF8, "application/json"))
                    using (var response = await Http.PostAsync(uri, content, timeout.Token).ConfigureAwait(false))
                    {
                        var text = await response.Content.ReadAsStringAsync(timeout.Token).ConfigureAwait(false);
                        return ServerAnswer.Read(text, (int)response.StatusCode, Json);
                    }
                }
                catch (HttpRequestException ex)
                {
                    return ServerAnswer.Unreachable(ex.Message);
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    return ServerAnswer.Unreachable("It did not answer within " + (int)_timeout.TotalSeconds + " seconds.");
                }
            }
        }
    }
}
