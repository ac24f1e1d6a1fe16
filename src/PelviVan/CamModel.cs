using System.Collections.ObjectModel;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Xamarin.Essentials;
namespace PelviVan
{
    public class CamModelx
    {
        public string Name { get; set; }
        public string Comment { get; set; }
        public bool IsOnline { get; set; }
        public string Image { get; set; }
        public string GUID { get; set; }
        public string URL { get; set; }
    }

    public class GroupedCamModelx : ObservableCollection<CamModelx>
    {
        public string LongName { get; set; }
        public string ShortName { get; set; }
    }
}
