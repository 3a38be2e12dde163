/*
 * Runs the photo web service end to end through WebApplicationFactory and checks status codes,
 * response bytes and saved files. The constructor fills a flat settings dictionary and starts two
 * local Camera servers, one open and one requiring Basic credentials. CreateApp layers those
 * settings onto each app's configuration, so a test that adds a camera entry does so before
 * calling CreateApp. Every factory and camera is collected in _disposables, and Dispose closes
 * them before removing the run folder.
 */
using System.Net;
using System.Net.Sockets;
using CameraStandIn;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using PhotoService.CameraClients;
using PhotoService.Configuration;

namespace PhotoService.Tests
{
    // Each test runs the program as Program.cs joins it (in Development, WebApplicationFactory's default),
    // against camera stand-ins on free loopback ports, with its own settings and photos folder.
    public sealed class PhotoServiceTests : IDisposable
    {
        /// <summary>
        /// The two cameras serve different bytes, so an assert on the returned photo also shows
        /// which camera was used.
        /// </summary>
        private static readonly byte[] _openBytes = { 1, 2, 3 };
        private static readonly byte[] _lockedBytes = { 4, 5, 6 };

        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder for camera JPEG
        /// files and the photos directory.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "runs", Guid.NewGuid().ToString())).FullName;
        private readonly List<IDisposable> _disposables = new();
        /// <summary>
        /// Keys are configuration paths with ':' between levels; the same dictionary feeds both the
        /// apps and the directly built CameraClientProvider.
        /// </summary>
        private readonly Dictionary<string, string?> _settings = new();
        private readonly string _openUrl;

        public PhotoServiceTests()
        {
            // OnePhotoOverMaxPhotosCountDropsTheOldest depends on this limit of 2.
            _settings["Section:Common:param:MaxPhotosCount:Value"] = "2";
            // Photos land inside the run folder, where
            // PhotosAreSavedAtShutdownAndServedAfterTheNextStart looks for <order>.jpg.
            _settings["Section:Common:param:PhotosUploadDirectory:Value"] = Path.Combine(_dir, "photos");
            _openUrl = StartCamera(_openBytes);
            AddCamera("Open", "None", _openUrl);
            // The same credentials go to the camera and to its settings entry, so only a service
            // that sends them gets past the camera's 401.
            AddCamera("Locked", "Basic", StartCamera(_lockedBytes, "user", "pass"), "user", "pass");
        }

        [Fact]
        public async Task TakePhotoFromOpenCameraThenGetPhotoReturnsItsBytes()
        {
            var client = CreateApp().CreateClient();
            var order = Guid.NewGuid();

            Assert.Equal(HttpStatusCode.OK, (await TakePhoto(client, order, "Open")).StatusCode);
            var photo = await client.GetAsync($"/Photo/GetPhoto?orderGuid={order}");

            Assert.Equal("image/jpeg", photo.Content.Headers.ContentType?.MediaType);
            Assert.Equal(_openBytes, await photo.Content.ReadAsByteArrayAsync());
        }

        [Fact]
        public async Task TakePhotoFromBasicCameraSendsTheConfiguredCredentials()
        {
            var client = CreateApp().CreateClient();
            var order = Guid.NewGuid();

            // Camera answers 401 unless the Authorization header matches user:pass, so OK here
            // proves the configured credentials were sent.
            Assert.Equal(HttpStatusCode.OK, (await TakePhoto(client, order, "Locked")).StatusCode);
            Assert.Equal(_lockedBytes, await client.GetByteArrayAsync($"/Photo/GetPhoto?orderGuid={order}"));
        }

        [Fact]
        public async Task TwoFirstRequestsForOneCameraAtOnceShareOneClient()
        {
            // Built without the web app, so MeetingFactory can hold both Create calls open at
            // once.
            var provider = new CameraClientProvider(new MeetingFactory(), new ConfigurationBuilder().AddInMemoryCollection(_settings).Build());

            var clients = await Task.WhenAll(Task.Run(() => provider.GetCameraClient("Open")), Task.Run(() => provider.GetCameraClient("Open")));

            // Same reference is required; two separate Create calls would return two distinct
            // clients.
            Assert.Same(clients[0], clients[1]);
        }

        [Fact]
        public async Task DeletePhotoThenGetPhotoAnswers400()
        {
            var client = CreateApp().CreateClient();
            var order = Guid.NewGuid();
            await TakePhoto(client, order, "Open");

            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"/Photo/DeletePhoto?orderGuid={order}")).StatusCode);
            // After deletion the order counts as unknown, so GetPhoto answers 400 rather than 404.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"/Photo/GetPhoto?orderGuid={order}")).StatusCode);
        }

        [Fact]
        public async Task PhotosAreSavedAtShutdownAndServedAfterTheNextStart()
        {
            var order = Guid.NewGuid();
            var file = Path.Combine(_dir, "photos", order + ".jpg");
            // Leaving this block disposes the factory and stops the app, which the test expects to
            // write held photos to disk.
            using (var app = CreateApp())
            {
                await TakePhoto(app.CreateClient(), order, "Open");
            }
            // Program.Main's own thread disposes the application once Run returns, so the file may come a moment later.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(file) && File.ReadAllBytes(file).SequenceEqual(_openBytes), 5000));

            // A fresh app over the same settings and photos folder.
            var client = CreateApp().CreateClient();

            Assert.Equal(_openBytes, await client.GetByteArrayAsync($"/Photo/GetPhoto?orderGuid={order}"));
            // The file is expected to be consumed when the app starts, not left beside the photo
            // held in memory.
            Assert.False(File.Exists(file));
        }

        [Fact]
        public async Task SwaggerListsTheThreeRoutesInDevelopment()
        {
            // Swagger is served only because the factory runs the app in Development.
            var swagger = await CreateApp().CreateClient().GetStringAsync("/swagger/v1/swagger.json");

            Assert.Contains("/Photo/TakePhoto", swagger);
            Assert.Contains("/Photo/GetPhoto", swagger);
            Assert.Contains("/Photo/DeletePhoto", swagger);
        }

        [Fact]
        public async Task BadRequestsAnswer400WithTheMessage()
        {
            var client = CreateApp().CreateClient();
            var order = Guid.NewGuid();
            await TakePhoto(client, order, "Open");

            await AssertBadRequest(TakePhoto(client, Guid.NewGuid(), "Unknown"), "Camera with name Unknown does not exist");
            // A second TakePhoto for an order that already has a photo.
            await AssertBadRequest(TakePhoto(client, order, "Open"), $"Photo for order {order} already exist");
            var unknown = Guid.NewGuid();
            await AssertBadRequest(client.GetAsync($"/Photo/GetPhoto?orderGuid={unknown}"), $"Photo for order {unknown} does not exist");
            // Without cameraName the body only has to mention that parameter's name.
            await AssertBadRequest(client.GetAsync($"/Photo/TakePhoto?orderGuid={Guid.NewGuid()}"), "cameraName");
        }

        [Fact]
        public async Task OnePhotoOverMaxPhotosCountDropsTheOldest()
        {
            var client = CreateApp().CreateClient();
            var orders = new[] { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };
            foreach (var order in orders)
            {
                await TakePhoto(client, order, "Open");
            }

            // Task.WhenAll keeps the array order, so answers line up with orders.
            var answers = await Task.WhenAll(orders.Select(order => client.GetAsync($"/Photo/GetPhoto?orderGuid={order}")));

            // With MaxPhotosCount 2, the third photo makes three, so the first order is dropped:
            // 400, OK, OK.
            Assert.Equal(new[] { HttpStatusCode.BadRequest, HttpStatusCode.OK, HttpStatusCode.OK }, answers.Select(x => x.StatusCode));
        }

        /// <summary>
        /// Rows: a Basic entry with a user name but no password, and an entry whose auth type is
        /// neither None nor Basic.
        /// </summary>
        [Theory]
        [InlineData("Basic", true, "user", "Wrong")]
        [InlineData("Digest", true, null, "Wrong")]
        // An entry without Url refuses the whole camera settings, so a good camera fails too.
        [InlineData("None", false, null, "Open")]
        public async Task WrongCameraSettingsFailTheRequestAndStoreNothing(string authType, bool withUrl, string? userName, string cameraName)
        {
            AddCamera("Wrong", authType, withUrl ? _openUrl : null, userName);
            var client = CreateApp().CreateClient();
            var order = Guid.NewGuid();

            // A settings fault is expected to give 500, not the 400 used for bad requests.
            Assert.Equal(HttpStatusCode.InternalServerError, (await TakePhoto(client, order, cameraName)).StatusCode);
            // Any status but OK passes; the point is that no photo was stored.
            Assert.NotEqual(HttpStatusCode.OK, (await client.GetAsync($"/Photo/GetPhoto?orderGuid={order}")).StatusCode);
        }

        private static Task<HttpResponseMessage> TakePhoto(HttpClient client, Guid order, string cameraName)
        {
            return client.GetAsync($"/Photo/TakePhoto?orderGuid={order}&cameraName={cameraName}");
        }

        private static async Task AssertBadRequest(Task<HttpResponseMessage> request, string message)
        {
            var response = await request;
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            // Contains, so the message may sit inside a larger error body.
            Assert.Contains(message, await response.Content.ReadAsStringAsync());
        }

        private WebApplicationFactory<Program> CreateApp()
        {
            // Sources added later override earlier ones, so these keys win over the app's own
            // configuration files.
            var app = new WebApplicationFactory<Program>().WithWebHostBuilder(builder =>
                builder.ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(_settings)));
            _disposables.Add(app);
            return app;
        }

        private string StartCamera(byte[] photo, string? userName = null, string? userPassword = null)
        {
            var path = Path.Combine(_dir, Guid.NewGuid() + ".jpg");
            File.WriteAllBytes(path, photo);
            // Port 0 lets the system pick a free port; stopping the listener releases it for
            // Camera's HttpListener.
            var freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            var port = ((IPEndPoint)freePort.LocalEndpoint).Port;
            freePort.Stop();
            _disposables.Add(new Camera(port, path, userName, userPassword));
            // Camera answers any GET path with the file, so the path part is arbitrary.
            return $"http://127.0.0.1:{port}/snapshot.jpg";
        }

        private void AddCamera(string name, string authType, string? url, string? userName = null, string? userPassword = null)
        {
            // The key shape matches Constants.ConfigSection and CamerasSettingsSectionName.
            var prefix = $"Section:Cameras:param:{name}:";
            _settings[prefix + "Name"] = name;
            _settings[prefix + "AuthType"] = authType;
            _settings[prefix + "Url"] = url;
            _settings[prefix + "UserName"] = userName;
            _settings[prefix + "UserPassword"] = userPassword;
        }

        // Holds each first request inside Create until the other one is there too.
        private sealed class MeetingFactory : ICameraClientFactory
        {
            /// <summary>
            /// Two participants, one for each concurrent GetCameraClient call.
            /// </summary>
            private readonly Barrier _barrier = new(2);

            public ICameraClient Create(Param cameraSettings)
            {
                // After 5000 ms without a partner this returns false and goes on, so a provider
                // that calls Create once still passes, a few seconds late.
                _barrier.SignalAndWait(5000);
                return new SimpleCameraClient(new HttpClient(), cameraSettings.Url);
            }
        }

        public void Dispose()
        {
            // Hosts and camera listeners are closed first so their files can be deleted.
            _disposables.ForEach(x => x.Dispose());
            try
            {
                Directory.Delete(_dir, true);
            }
            catch (IOException)
            {
                // A photo that Program.Main's thread is still writing at shutdown; the folder is in the build output.
            }
        }
    }
}
