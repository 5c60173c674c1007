namespace BelroLia.Model.DataObjects
{
    /// <summary>
    /// An on/off point; its value is "0" or "1".
    /// </summary>
    public class BinaryObj : DataObj
    {
    }
}
