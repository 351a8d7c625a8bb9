namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Opciones para volver a cargar en el proyecto una familia editada (Family.LoadFamily): las
    /// mismas que LoadFamilyOptions, para que el tipo nuevo sustituya a la definición cargada.
    /// </summary>
    public class LoadOpts : LoadFamilyOptions
    {
    }
}
