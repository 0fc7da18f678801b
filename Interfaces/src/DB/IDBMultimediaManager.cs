/*
 * Reads multimedia records by id or by service, and ties them to service integrity by disabling
 * services whose media are broken.
 */
using System.Collections.Generic;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.DB
{
    public interface IDBMultimediaManager
    {
        List<Multimedia> GetMultimedias();

        /// <summary>
        /// GetMultimedia has decimal and int overloads, so the static type of the argument picks
        /// which one runs.
        /// </summary>
        Multimedia GetMultimedia(decimal id);
        Multimedia GetMultimedia(int id);

        void DeleteMultimedia();

        void DisableServicesWithBrokenMultimedia();

        Dictionary<int, Multimedia> GetMultimedias(int[] multIds);

        List<Multimedia> MultimediasForService(int servId);

        int UpdateServicesIntegrityByMultimedias(IEnumerable<Multimedia> multimedias);
    }
}
