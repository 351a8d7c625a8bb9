/*
 * Plain data holders with no logic. GroupUpdate pairs a Revit group's element id and name with its
 * item id, its version string, a list of ManageItemsSub entries and a boolean actualizar flag.
 * ElementosContenidosenGrupo records a family name, a type name and an element count for what a
 * group contains.
 */
using Autodesk.Revit.DB;
using IxviRio.UpdateBIM.Core.Model;
using System.Collections.Generic;

namespace IxviRio.UpdateBIM.Revit.Groups
{
    public class GroupUpdate
    {
        public string IdItem
        {
            get;
            set;
        }
        public string NameGroup
        {
            get;
            set;
        }
        public ElementId element
        {
            get;
            set;
        }
        public string version
        {
            get;
            set;
        }
        public List<ManageItemsSub> items
        {
            get;
            set;
        }
        public bool actualizar
        {
            get;
            set;
        }
    }

    public class ElementosContenidosenGrupo
    {
        public string nombreFamilia
        {
            get;
            set;
        }
        public string nombreTipo
        {
            get;
            set;
        }
        public int numeroElementos
        {
            get;
            set;
        }
    }
}
