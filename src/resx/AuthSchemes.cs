/*
 * Names the None and Basic authentication types as string constants.
 */
namespace PhotoService.resx
{
    internal static class AuthSchemes
    {
        public const string None = "None";
        public const string Basic = "Basic";
    }
}
