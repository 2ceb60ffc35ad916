/*
 * Update details handed from the manifest check to the download step.
 */
namespace UIOverhaul.Updates
{
    public class UpdateInfo
    {
        public string Version;
        public string Notes;
        public string Url;
        public bool   Mandatory;
        public string Sha256;
    }
}
