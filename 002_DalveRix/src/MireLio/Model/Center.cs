/*
 * One tutorial centre as the centres list returns it.
 */
namespace MireLio.Model
{
    public class Center
    {
        public string name { get; set; }
        public string address { get; set; }
        public string phone { get; set; }
    }
}
