/*
 * Takes a photo by sending a GET to the camera's fixed URL and returning the response body;
 * headers preset on the HttpClient go with each request.
 */
namespace PhotoService.CameraClients
{
    internal class SimpleCameraClient : ICameraClient
    {
        private readonly HttpClient _httpClient;
        private readonly string _url;
        public SimpleCameraClient(HttpClient httpClient, string url)
        {
            _url = url;
            _httpClient = httpClient;
        }

        public async ValueTask<byte[]> TakePhoto()
        {
            return await _httpClient.GetByteArrayAsync(_url);
        }
    }
}
