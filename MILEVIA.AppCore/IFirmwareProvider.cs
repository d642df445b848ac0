using System.IO;
using System.IO.Compression;
using MILEVIA.AppCore.Messaging;

namespace MILEVIA.AppCore
{
    public interface IFirmwareProvider
    {
        /// <summary>
        /// Obtiene info de actualizaciones de firmware disponibles para Estaciones y seldadores y sus respectivos ficheros
        /// </summary>
        FirmwareInfo SearchFirmwareUpdates();

        /// <summary>
        /// Carga el firmware desde el fichero seleccionado, descomprimiéndolo y cargando los bytes.
        /// </summary>
        /// <returns>Devuelve los bytes del programa y los bytes del checksum</returns>
        BinaryReader LoadFirmwareUpdate(string file);
    }
}
