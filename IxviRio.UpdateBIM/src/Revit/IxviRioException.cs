/*
 * Exception that carries a message and the Revit elements it concerns, exposed read-only as
 * Mensaje and Elementos; the base Exception message is left at its default.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace IxviRio.UpdateBIM.Revit
{
    internal class IxviRioException : Exception
    {
        private readonly string _mensaje;
        private readonly List<Element> _elementos;
        public string Mensaje => _mensaje;
        public List<Element> Elementos => _elementos;

        public IxviRioException(string mensaje, List<Element> elementos)
        {
            _mensaje = mensaje;
            _elementos = elementos;
        }
    }
}
