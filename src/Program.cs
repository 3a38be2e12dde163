/*
 * Hosts the photo service as a Windows service with controllers, loading settings from an XML file
 * and logging through NLog. Every service is a singleton, so one photo storage and one camera
 * client cache serve all requests. Any exception escaping startup or the run is written to the
 * Windows event log instead of propagating.
 */
using EventLogWritter;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;

using NLog.Web;
using Microsoft.Extensions.Hosting;

using PhotoService.CameraClients;
using PhotoService.Storage;
using Microsoft.Extensions.Logging;
using PhotoService.Configuration;

class Program
{
    private static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.ClearProviders();
        builder.Configuration.AddXmlFile("ServiceSettings.xml");
        // Keys follow the XML element path, with each param element's Name attribute added as a
        // segment before its Value attribute.
        var journalName = builder.Configuration.GetValue<string>("Section:EventLogging:param:JournalName:Value");
        var sourceName = builder.Configuration.GetValue<string>("Section:EventLogging:param:SourceName:Value");
        // Created before the try block so that failures while building or running the host can
        // still be reported.
        var eventViewerLogWritter = new EventViewerLogWritter(sourceName, journalName, false);
        try
        {            
            builder.Host.UseNLog();
            builder.Host.UseWindowsService();
            builder.Services.AddWindowsService();
            builder.Services.AddHttpClient();
            builder.Services.AddSingleton<ICameraClientFactory, CameraClientFactory>();
            builder.Services.AddSingleton<ICameraClientProvider,CameraClientProvider>();            
            builder.Services.AddSingleton<IPhotoStorage, PhotoStorage>();
            builder.Services.AddSingleton<PhotoService.IPhotoService, PhotoService.PhotoService>();

            builder.Services.AddControllers();
            builder.Services.AddEndpointsApiExplorer();
            builder.Services.AddSwaggerGen();

            // Disposing the app disposes the container and with it the photo storage, which writes
            // its in-memory photos to disk on shutdown.
            using (var app = builder.Build())
            {
                if (app.Environment.IsDevelopment())
                {
                    app.UseSwagger();
                    app.UseSwaggerUI();
                }

                app.MapControllers();
                app.Run();
            }
        }
        catch (Exception ex)
        {
            eventViewerLogWritter.WriteError(ex.ToString());
        }
    }
}
