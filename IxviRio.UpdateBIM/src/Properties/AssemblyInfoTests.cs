using System.Runtime.CompilerServices;

// Las pruebas usan las clases internas del add-in (Funciones, los campos de los formularios).
[assembly: InternalsVisibleTo("IxviRio.UpdateBIM.Tests")]
