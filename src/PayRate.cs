/*
 * Pairs a pay rate ID with a text description, which is empty by default.
 */
namespace HomeCareLogger.Views
{
    public class PayRate
    {
        public int ID;
        public string description = "";
    }
}
