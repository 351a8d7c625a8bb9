namespace IxviRio.UpdateBIM.Core
{
    /// <summary>
    /// Métodos de extensión para leer los valores que devuelve la base de datos:
    /// reader["Campo"].DbNullToNull() y Extensions.Conversion.DbNullToNull(reader["Campo"]).
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Devuelve null en lugar de DBNull; cualquier otro valor pasa sin cambios.
        /// </summary>
        public static object DbNullToNull(this object valor)
        {
            return global::IxviRio.UpdateBIM.Core.Conversion.DbNullToNull(valor);
        }

        public static class Conversion
        {
            public static object DbNullToNull(object valor)
            {
                return global::IxviRio.UpdateBIM.Core.Conversion.DbNullToNull(valor);
            }

            /// <summary>
            /// Devuelve valorNotNull en lugar de DBNull.
            /// </summary>
            public static object DbNullToOther(object valor, string valorNotNull)
            {
                return global::IxviRio.UpdateBIM.Core.Conversion.DbNullToOther(valor, valorNotNull);
            }
        }
    }
}
