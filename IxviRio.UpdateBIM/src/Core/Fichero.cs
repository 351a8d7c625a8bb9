using System.IO;
using System.Windows.Forms;
using System;

namespace IxviRio.UpdateBIM.Core
{
    /// <summary>
    /// Wraps a file path. Existence is checked on every call.
    /// </summary>
    public class Fichero
    {
        #region Definiciones
        private readonly string _sRuta;

        #endregion

        #region Métodos Públicos
        /// <summary>
        /// Muestra el diálogo para elegir un fichero en el que guardar devolviendo el fichero seleccionado
        /// </summary>
        /// <param name="sFiltro"></param>
        /// <returns></returns>
        public static Fichero PedirFicheroGuardar(string sFiltro)
        {
            Fichero oElegido = null;
            using (SaveFileDialog fichero = new SaveFileDialog())
            {
                fichero.Filter = sFiltro;
                // Cancelling the dialog returns null.
                if (fichero.ShowDialog() == DialogResult.OK)
                    oElegido = new Fichero(fichero.FileName);
            }

            return oElegido;
        }

        #endregion

        #region Propiedades

        /// <summary>
        /// Ruta del fichero
        /// </summary>
        public string Ruta
        {
            get
            {
                return _sRuta;
            }
        }

        /// <summary>
        /// True si el fichero existe
        /// </summary>
        public bool Existe
        {
            get
            {
                return File.Exists(_sRuta);
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Construye con la ruta del fichero
        /// </summary>
        /// <param name="sRuta">Ruta del fichero</param>
        public Fichero(string sRuta)
        {
            _sRuta = sRuta;
        }

        #endregion

        #region Métodos
        /// <summary>
        /// Borrar el fichero
        /// </summary>
        /// <returns></returns>
        public bool Borrar()
        {
            bool bResultado = false;

            try
            {
                // A file that does not exist counts as deleted.
                if (Existe)
                    File.Delete(_sRuta);

                bResultado = true;
            }
            catch (Exception ex)
            {
                // Errors are shown to the user, and the caller only sees false.
                Mensajes.MostrarError(Conversion.Idioma("Error al borrar el fichero ", manageTranslations: AppCore.translations) + Ruta + "\".\n\n" + ex.Message);
            }

            return bResultado;
        }

        #endregion
    }
}
