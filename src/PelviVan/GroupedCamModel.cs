/*
 * Observable list of CamModel entries carrying long and short group labels.
 */
using System.Collections.ObjectModel;

namespace PelviVan
{
    public class GroupedCamModel : ObservableCollection<CamModel>
    {
        public string LongName { get; set; }
        public string ShortName { get; set; }

    }
}
