// Stand-in for an IP camera (a device these machines lack): listens on 127.0.0.1 at the given port and
// answers each GET with the bytes of the given JPEG file, read anew for each request. Given a user name
// and password, it answers 401 to a request whose Basic Authorization header does not carry them.
// Run it as a program (Camera <port> <jpeg file> [<user name> <password>]), or start one from code.
using System.Net;
using System.Text;

namespace CameraStandIn
{
    public sealed class Camera : IDisposable
    {
        private readonly HttpListener _listener = new();
        private readonly string _jpegPath;
        private readonly string? _expectedAuthorization;

        public Camera(int port, string jpegPath, string? userName = null, string? userPassword = null)
        {
            _jpegPath = jpegPath;
            if (userName != null && userPassword != null)
            {
                _expectedAuthorization = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(userName + ":" + userPassword));
            }
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            _ = Task.Run(ServeAsync);
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                using var response = context.Response;
                if (_expectedAuthorization != null && context.Request.Headers["Authorization"] != _expectedAuthorization)
                {
                    response.StatusCode = (int)HttpStatusCode.Unauthorized;
                    response.AddHeader("WWW-Authenticate", "Basic");
                    continue;
                }
                var bytes = await File.ReadAllBytesAsync(_jpegPath);
                response.ContentType = "image/jpeg";
                response.ContentLength64 = bytes.Length;
                await response.OutputStream.WriteAsync(bytes);
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        public static void Main(string[] args)
        {
            using var camera = new Camera(int.Parse(args[0]), args[1], args.ElementAtOrDefault(2), args.ElementAtOrDefault(3));
            Console.WriteLine($"Camera stand-in on http://127.0.0.1:{args[0]}/ serving {args[1]}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
