/*
 * Builds a camera client from one camera's settings, choosing by its auth scheme: none gives a
 * plain HTTP client, basic adds a preset Authorization header, and any other scheme throws. Each
 * call takes a fresh HttpClient from the factory, so the header set for one camera is not shared
 * with another.
 */
using PhotoService.Configuration;
using PhotoService.resx;

using System.Net.Http.Headers;
using System.Text;

namespace PhotoService.CameraClients
{
    public interface ICameraClientFactory
    {
        ICameraClient Create(Param cameraSettings);
    }
    internal class CameraClientFactory : ICameraClientFactory
    {
        private readonly IHttpClientFactory _httpClientFactory;

        public CameraClientFactory(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        public ICameraClient Create(Param cameraSettings)
        {
            // AuthType is matched by exact, case-sensitive string equality against the scheme
            // constants.
            if (cameraSettings.AuthType == AuthSchemes.None)
            {
                var client = _httpClientFactory.CreateClient();                
                return new SimpleCameraClient(client, cameraSettings.Url);
            }
            else if (cameraSettings.AuthType == AuthSchemes.Basic)
            {
                if (string.IsNullOrWhiteSpace(cameraSettings.UserName) || string.IsNullOrWhiteSpace(cameraSettings.UserPassword))
                {
                    throw new FormatException("Unexpected UserName or UserPassword for camera " + cameraSettings.Name);
                }

                var client = _httpClientFactory.CreateClient();
                // For example, user cam and password pw give cam:pw before Base64 encoding; ASCII
                // encoding turns any non-ASCII character into a question mark.
                string authInfo = cameraSettings.UserName + ":" + cameraSettings.UserPassword;
                string base64Encoded = Convert.ToBase64String(Encoding.ASCII.GetBytes( authInfo ));
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AuthSchemes.Basic, base64Encoded);
                return new SimpleCameraClient(client, cameraSettings.Url);
            }
            else
            {
                throw new FormatException("Unexpected AuthType in camera settings configuration");
            }
        }
    }
}
