using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
namespace PrineVik.Licensing {

    internal sealed partial class TrialClient
    {
        /// <summary>
        ///   Sends <paramref name="request" /> and returns the status with the body parsed as JSON, or<br />
        ///   a null body when it is empty, over <see cref="MaxAnswer" /> bytes or not JSON. A request<br />
        ///   that gets no answer gives status 0. No signature is checked here.
        /// </summary>
        private async Task<(int, JsonDocument?)> SendAsync(HttpRequestMessage request, CancellationToken cancel)
        {
            try
            {
                using HttpResponseMessage response = await _http.SendAsync(request, cancel).ConfigureAwait(false);
                int code = (int)response.StatusCode;
                using Stream stream = await response.Content.ReadAsStreamAsync(cancel).ConfigureAwait(false);
                // One byte more than allowed is read, so an answer over the limit is told apart
                // from one exactly at it.
                byte[] buffer = new byte[MaxAnswer + 1];
                int length = 0;
                int read;
                while (length < buffer.Length
                       && (read = await stream.ReadAsync(buffer.AsMemory(length), cancel).ConfigureAwait(false)) > 0)
                    length += read;
                if (length == 0 || length > MaxAnswer)
                    return (code, null);
                try
                {
                    return (code, JsonDocument.Parse(buffer.AsMemory(0, length)));
                }
                catch (JsonException)
                {
                    return (code, null);
                }
            }
            catch (HttpRequestException)
            {
                return (0, null);
            }
        }
    }
}
