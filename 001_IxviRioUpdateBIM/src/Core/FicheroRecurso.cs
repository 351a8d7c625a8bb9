/*
 * Reads a resource embedded in the running assembly and can copy it to disk. The resource name is
 * built from the namespace of the assembly's type named App, a dot and the given file name.
 * Guardar gets its data from GetStream and reports read or write failures through Mensajes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace IxviRio.UpdateBIM.Core
{
    public class FicheroRecurso
    {
        private readonly string _sNombre;
        public FicheroRecurso(string sNombre)
        {
            _sNombre = sNombre;
        }

        public Stream GetStream()
        {
            Stream oStream = null;

            Assembly oAssembly = Assembly.GetExecutingAssembly();
            // SingleOrDefault throws if more than one type is named App. This call sits outside
            // the try block below.
            string sNamespace = oAssembly.GetTypes().SingleOrDefault(t => t.Name == "App").Namespace;

            try
            {
                // GetManifestResourceStream returns null when no resource has that name. Guardar
                // checks for this case.
                oStream = oAssembly.GetManifestResourceStream(sNamespace + "." + _sNombre);
            }
            catch (Exception e)
            {
                string sError = Conversion.Idioma("Error al leer el fichero de recurso ") + _sNombre + "\".\n\n" + e.Message;
                Mensajes.MostrarError(sError);
            }

            return oStream;
        }

        public bool Guardar(string sRuta)
        {
            bool bGuardar = false;

            Stream oStream = GetStream();
            if (oStream != null)
            {
                try
                {
                    // Reads the whole resource into one array sized from the stream length.
                    int iLenStream = (int)oStream.Length;
                    Byte[] aBytes = new Byte[iLenStream];
                    oStream.Read(aBytes, 0, iLenStream);
                    File.WriteAllBytes(sRuta, aBytes);
                    bGuardar = true;
                }
                catch (Exception e)
                {
                    string sError = Conversion.Idioma("Error al crear el fichero ") + sRuta + "\".\n\n" + e.Message;
                    Mensajes.MostrarError(sError);
                }
            }
            else
            {
                // A missing resource still leaves an empty file at sRuta, but the method returns
                // false.
                File.WriteAllBytes(sRuta, new Byte[0]);
            }

            return bGuardar;
        }
    }
}
