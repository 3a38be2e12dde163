using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using PhotoService;
using System.ComponentModel.DataAnnotations;
namespace PhotoService.Controllers
{
    [ApiController]
    [Route("[controller]/[action]")]
    public class PhotoController : ControllerBase
    {
        private readonly IPhotoService _photoService;

        public PhotoController(IPhotoService photoService)
        {
            _photoService = photoService;
        }

        /// <summary>
        /// Takes a photo using the specified camera and saves it with the specified order ID.
        /// </summary>
        /// <param name="orderGuid">Guid of order so the photos can be named</param>
        /// <param name="cameraName">Name of camera from which the photo should be taken</param>
        [HttpGet(Name = "TakePhoto")]
        public async ValueTask TakePhoto([Required] Guid orderGuid, [Required] string cameraName)
        {
            // Only BadHttpRequestException becomes a 400 with its message as the body. Other
            // exceptions go to the framework unchanged.
            try
            {
                await _photoService.TakePhoto(orderGuid, cameraName);
            }
            catch (BadHttpRequestException ex)
            {
                // The status has to be set before the body is written, because writing starts the
                // response.
                Response.StatusCode = StatusCodes.Status400BadRequest;
                await Response.WriteAsync(ex.Message);
            }
        }

        /// <summary>
        /// Gets the photo with the specified order ID.
        /// Returns a FileResult with the image data and a content type of "image/jpeg".
        /// </summary>
        /// <param name="orderGuid">Guid of order so the photo can be found</param>
        [HttpGet(Name = "GetPhoto")]
        public IActionResult GetPhoto([Required] Guid orderGuid)
        {
            try
            {
                var photo = _photoService.GetPhoto(orderGuid);
                // The content type is always image/jpeg, whatever bytes the camera returned.
                return File(photo, "image/jpeg");
            }
            catch (BadHttpRequestException ex)
            {
                return BadRequest(ex.Message);
            }

        }

        /// <summary>
        /// Deletes the photo with the specified order ID.
        /// </summary>
        /// <param name="orderGuid">Guid of order so the photo can be found</param>
        [HttpGet(Name = "DeletePhoto")]
        public IActionResult DeletePhoto([Required] Guid orderGuid)
        {
            try
            {
                // Deleting an order with no photo does not throw, so it still returns 200.
                _photoService.DeletePhoto(orderGuid);
                return Ok();
            }
            catch (BadHttpRequestException ex)
            {
                return BadRequest(ex.Message);
            }
        }
    }
}
