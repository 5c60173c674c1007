namespace BelroLia.Model.DataObjects
{
    /// <summary>
    /// A text point of at most MaxLength characters.
    /// </summary>
    public class StringObj : DataObj
    {
        public int MaxLength { get; set; }
    }
}
