/*
 * Pairs a funder ID with a text description, which is empty by default.
 */
namespace HomeCareLogger.Views
{
    public class Funder {
        public int ID;
        public string description = "";
    }
}
