// Stand-in for the Windows event log writer library, which no registry serves: the Windows event log
// is a host these machines lack, so the error is written with its source and journal names to
// standard error instead.
namespace EventLogWritter
{
    public class EventViewerLogWritter
    {
        private readonly string? _sourceName;
        private readonly string? _journalName;

        // The third argument belongs to the real library; the stand-in has no use for it.
        public EventViewerLogWritter(string? sourceName, string? journalName, bool option)
        {
            _sourceName = sourceName;
            _journalName = journalName;
        }

        public void WriteError(string message)
        {
            Console.Error.WriteLine($"{_journalName}/{_sourceName} error: {message}");
        }
    }
}
