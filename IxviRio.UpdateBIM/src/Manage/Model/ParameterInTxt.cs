namespace IxviRio.UpdateBIM.Manage.Model
{
    /// <summary>
    /// Parámetro de tipo definido en el txt de tipos de una familia.
    /// </summary>
    public class ParameterInTxt
    {
    }
}
