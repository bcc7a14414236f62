/*
 * Receives each JSON blob. Program filters on oh, ow and ity and keeps ou.
 */
namespace Syvolio.Privelix.WebArt
{
    public class Metadata
    {
        public int oh { get; set; }
        public int ow { get; set; }
        public string ou { get; set; }
        public string ity { get; set; }
    }
}
