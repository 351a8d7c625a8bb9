/*
 * Declares three enums: an element kind, the names of shared parameters and a shared parameter
 * group; each member takes its default value, counting up from zero.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using System;


namespace IxviRio.UpdateBIM.Core
{
    public enum TipoElemento
    {
        IxviRioVersionFile
    }

    public enum NombreParametroCompartido
    {
        IxviRioVersionFile,
        IxviRioVersionFile2,
        IxviRioVersionParameter,
        IxviRioGroupFile
    }

    public enum NombreGrupoParametroCompartido
    {
        Version
    }
}
