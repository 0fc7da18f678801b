/*
 * Takes a list of multimedia items to start downloading and returns an int.
 */
using System.Collections.Generic;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.Network.Loader
{
    public interface IMultimediaDownloader
    {
        int BeginDownload(List<Multimedia> multimedias);
    }
}
