/*
 * Groups an ETICS usage category and insulation with its list of anchors and an integer
 * SelectedAnchor.
 */
using System.Collections.Generic;

namespace torderel.Model.Revit.UserData
{
    public class Etics
    {
        public string UsageCategory { get; set; }

        public string Insulation { get; set; }

        public int SelectedAnchor { get; set; }

        public List<Anchor> Anchors { get; set; }
    }
}
