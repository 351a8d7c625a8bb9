/*
 * Wraps one file path and lets the user pick a save location. Delete failures are shown through
 * Mensajes and reported as false.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace IxviRio.UpdateBIM.Core
{
    public class Fichero
    {
        /// <summary>
        /// Returns null if the user closes or cancels the dialog. The dialog is disposed by the
        /// using block either way.
        /// </summary>
        public static Fichero PedirFicheroGuardar(string sFiltro)
        {
            Fichero oFichero = null;

            using (var oSave = new SaveFileDialog())
            {
                oSave.Filter = sFiltro;
                if (oSave.ShowDialog() == DialogResult.OK)
                {
                    oFichero = new Fichero(oSave.FileName);
                }
            }

            return oFichero;
        }

        public string Ruta
        {
            get { return _sRuta; }
        }
        public bool Existe
        {
            get { return File.Exists(_sRuta); }
        }

        private readonly string _sRuta = null;

        public Fichero(string sRuta)
        {
            _sRuta = sRuta;
        }

        /// <summary>
        /// Returns true when the file is already missing or was deleted. On an exception it shows a
        /// translated error with the path and returns false.
        /// </summary>
        public bool Borrar()
        {
            bool bBorrar = false;

            try
            {
                if (Existe)
                {
                    File.Delete(_sRuta);
                }
                bBorrar = true;
            }
            catch (Exception e)
            {
                string sError = Conversion.Idioma("Error al borrar el fichero ") + _sRuta + "\".\n\n" + e.Message;
                Mensajes.MostrarError(sError);
            }

            return bBorrar;
        }
    }
}
