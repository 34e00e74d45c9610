namespace HomeCareLogger.Models
{
    /// <summary>
    /// One entry of the ItemsPageMain menu: the label that OnItemSelected matches on, and a line
    /// of description under it.
    /// </summary>
    public class ItemMain
    {
        public string Text { get; set; }
        public string Description { get; set; }
    }
}
