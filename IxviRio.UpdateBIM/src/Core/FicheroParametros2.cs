/*
 * Builds a fixed path for a parameter text file in an application folder under the user's temp
 * directory. It can write that file there from an embedded resource of the same name, or delete
 * it. Ruta is valid at once, but the file exists only after Crear succeeds.
 */
namespace IxviRio.UpdateBIM.Core
{
    class FicheroParametros2
    {
        const string _FICHERO_PARAMETROS = "IxviRioUpdateBIM.txt";

        readonly string _sRuta;

        //------------------------------------------------------------------------------
        public FicheroParametros2()
        {
            // The path takes the form temp\<AppCore.Nombre>\IxviRioUpdateBIM.txt, so each
            // application name gets its own folder.
            _sRuta = System.IO.Path.Combine(System.IO.Path.GetTempPath(), AppCore.Nombre + "\\" + _FICHERO_PARAMETROS);
        }
        //------------------------------------------------------------------------------
        public string Ruta => _sRuta;
        //------------------------------------------------------------------------------
        public bool Crear()
        {
            bool bRet = false;
            Directorio oDir = new Directorio(System.IO.Path.GetDirectoryName(_sRuta));
            // If the folder cannot be created, nothing is written and Crear returns false.
            if (oDir.Crear())
            {
                FicheroRecurso oFich = new FicheroRecurso(_FICHERO_PARAMETROS);
                bRet = oFich.Guardar(_sRuta);
            }
            return bRet;
        }
        //------------------------------------------------------------------------------
        public void Borrar()
        {
            Fichero oFich = new Fichero(_sRuta);
            oFich.Borrar();
        }

    }
}
