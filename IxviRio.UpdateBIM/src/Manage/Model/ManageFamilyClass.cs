using System;

namespace IxviRio.UpdateBIM.Manage.Model
{
    /// <summary>
    /// Class (folder) of a manufacturer's catalogue tree. IdNivel is the depth, 1 for a root, and
    /// IdSubNivel the parent class, Guid.Empty for a root.
    /// </summary>
    public class ManageFamilyClass
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid IdManufacturer { get; set; }
        public int IdNivel { get; set; }
        public Guid IdSubNivel { get; set; }
        /// <summary>
        /// Path of the class in the tree, as obtenerRutaDelArbol builds it.
        /// </summary>
        public string RutaArbol { get; set; }
    }
}
