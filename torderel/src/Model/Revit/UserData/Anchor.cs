/*
 * Holds one anchor's settings as read from XML and notifies bound UI when Nrk changes. Nrk is left
 * out of the XML, and the other properties raise no change events.
 */
using torderel.ViewModel;
using System.Xml.Serialization;

namespace torderel.Model.Revit.UserData
{
    /// <summary>
    /// Kotvicí prvek v xml
    /// </summary>
    public class Anchor : BaseViewModel
    {
        public string Name { get; set; }

        public string Montage { get; set; }

        public double Rpanel { get; set; }

        public double Rjoint { get; set; }

        public double InSituForce { get; set; }

        /// <summary>
        /// 0 T-schema, 1 W-schema, 2 in the panel axis (P).
        /// </summary>
        public int Schema { get; set; }

        public string SystemKlasse { get; set; }

        public double EticsDensity { get; set; }

        /// <summary>
        /// The setter raises PropertyChanged through BaseViewModel even when the new value equals
        /// the old one.
        /// </summary>
        private double nrk;
        [XmlIgnore]
        public double Nrk { get => nrk; set { nrk = value; RaisePropertyChangedEvent(nameof(Nrk)); } }
    }
}
