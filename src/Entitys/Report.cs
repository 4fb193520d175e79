/*
 * Payload for server feedback, pairing the reporting user's chain ID with free feedback text.
 */
namespace AViewer.Entitys
{
    class Report
    {
        public string ReporterChainID { get; internal set; }
        public string Feedback { get; internal set; }
    }
}
