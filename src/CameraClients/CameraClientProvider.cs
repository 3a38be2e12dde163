/*
 * Hands out one camera client per configured camera name, creating it on first request and caching
 * it for later calls. The constructor binds the camera settings section once and rejects the whole
 * configuration if any camera lacks a name, URL or auth type, so later lookups can rely on those
 * fields. An unknown name becomes a BadHttpRequestException, which the controller turns into a 400
 * response.
 */
using Microsoft.AspNetCore.Http;

using PhotoService.Configuration;
using PhotoService.resx;
using System.Collections.Concurrent;
using ConfigurationSection = PhotoService.Configuration.ConfigurationSection;

namespace PhotoService.CameraClients
{
    public interface ICameraClientProvider
    {
        ICameraClient GetCameraClient(string cameraName);
    }
    internal class CameraClientProvider : ICameraClientProvider
    {
        private readonly ICameraClientFactory _clientFactory;
        private readonly ConfigurationSection _configurationSection;

        private readonly ConcurrentDictionary<string, ICameraClient> _cameraClients = new();
        public CameraClientProvider(ICameraClientFactory clientFactory, IConfiguration configuration)
        {
            _clientFactory = clientFactory;

            _configurationSection = configuration.GetSection(Constants.ConfigSection)
                                                 .GetSection(Constants.CamerasSettingsSectionName)
                                                 .Get<ConfigurationSection>();
            if (_configurationSection.Param.Any(x => string.IsNullOrWhiteSpace(x.Name) 
                                                     || string.IsNullOrWhiteSpace(x.Url)  
                                                     || string.IsNullOrWhiteSpace(x.AuthType)))
            {
                throw new FileLoadException("Wrong camera settings configuration format");
            }

        }
        public ICameraClient GetCameraClient(string cameraName)
        {
            // Names are matched exactly and case-sensitively, both in this cache and in the
            // settings lookup.
            if (_cameraClients.TryGetValue(cameraName, out var client))
            {
                return client;
            }
            else
            {
                var cameraSettings = GetCameraSettings(cameraName);
                client = _clientFactory.Create(cameraSettings);
                // If two callers race on a new name, both may build a client, but GetOrAdd keeps
                // whichever was stored first and returns it to both, so callers share one client
                // per camera; a factory exception leaves nothing cached.
                return _cameraClients.GetOrAdd(cameraName, client);
            }
        }

        private Param GetCameraSettings(string cameraName)
        {
            try
            {
                return _configurationSection.Param.First(x => x.Name == cameraName);
            }
            catch (InvalidOperationException)
            {
                throw new BadHttpRequestException("Camera with name " + cameraName + " does not exist");
            }
        }
    }
}
