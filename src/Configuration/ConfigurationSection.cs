/*
 * Holds a settable list of Param entries, empty by default.
 */
namespace PhotoService.Configuration
{
    public class ConfigurationSection
    {
        public List<Param> Param { get; set; } = new();
    }
}
