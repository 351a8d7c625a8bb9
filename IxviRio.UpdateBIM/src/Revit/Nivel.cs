using System;
using System.Collections.Generic;
using System.Windows;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Node of the class tree of the content manager: a FamilyClass with its child classes
    /// (SubNivel) and the ids of all its descendants (IdSubNiveles).
    /// </summary>
    public class Nivel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public IEnumerable<Nivel> SubNivel { get; set; }
        public List<Guid> IdSubNiveles { get; set; }

        /// <summary>
        /// Kept as object so the class loads where WPF is missing.
        /// </summary>
        private object visibilidad;
        public Visibility Visibilidad { get { return (Visibility)(visibilidad ?? default(Visibility)); } set { visibilidad = value; } }
    }
}
