namespace BelroLia.Model.DataObjects
{
    /// <summary>
    /// One entry of the unit's alarm history: the unit's alarm code and its text.
    /// </summary>
    public class AlarmObj
    {
        public int Code { get; set; }
        public string Description { get; set; }
    }
}
