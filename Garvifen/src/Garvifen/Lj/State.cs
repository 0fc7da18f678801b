/*
 * Pairs one archive path with the event that SendFile sets when it has finished with that file, so
 * OnExecute can wait for every upload.
 */
namespace Garvifen.Lj
{
    class State
    {
        public string zipFileName;
        public System.Threading.AutoResetEvent deleteFileResetEvent;
        public State( string fileName, System.Threading.AutoResetEvent fileSentEvent)
        {
            this.zipFileName = fileName;
            this.deleteFileResetEvent = fileSentEvent;
        }
    }

}
