/*
 * Mutable data record with no behaviour: name, comment, online flag, image, GUID and URL, all
 * freely settable.
 */
using Xamarin.Forms;

namespace PelviVan
{
    public class CamModel
    {
        public string Name { get; set; }
        public string Comment { get; set; }
        public bool IsOnline { get; set; }
        public string Image { get; set; }
        public string GUID { get; set; }
        public string URL { get; set; }
        

    }
}
