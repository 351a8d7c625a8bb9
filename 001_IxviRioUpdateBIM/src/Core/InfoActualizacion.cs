using System;

namespace IxviRio.UpdateBIM.Core
{
    /// <summary>Informacion de actualizacion</summary>
    public class InfoActualizacion : IComparable
    {
        /// <summary>Comparador</summary>
        public int CompareTo(object obj)
        {
            // Compares the other object's version to this one, so sorting puts the highest version
            // first. Versions are compared as text, not as numbers. Passing an object of another
            // type throws.
            return (((InfoActualizacion)obj).version.CompareTo(this.version));
        }
        /// <summary>Aplicacion</summary>
        public string aplicacion = "";
        /// <summary>Version</summary>
        public string version = "";
        /// <summary>Nombre ejecutable</summary>
        public string ejecutable = "";
        /// <summary>Ruta fichero documentación</summary>
        public string documentacion = "";
        /// <summary>Version minima necesaria para actualizar</summary>
        public string versionQueActualiza = "";
        /// <summary>Actualizacion obligatoria</summary>
        public bool obligatoria = true;
        /// <summary>
        /// Checksum text for the update, kept as given.
        /// </summary>
        public string crc = "";
    }
}
