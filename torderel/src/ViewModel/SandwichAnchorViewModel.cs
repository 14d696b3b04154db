/*
 * One sandwich with its full anchor list, the subset shown for the chosen schema, and a
 * user-entered Nrk. Whenever the selected anchor or NrkUser changes, the selected anchor's Nrk is
 * set by the same rule. It becomes NrkUser when that is above zero and below the anchor's
 * InSituForce, and InSituForce otherwise. For example, with InSituForce 1.2, NrkUser 0.8 gives
 * 0.8, while 1.5 or 0 gives 1.2.
 */
using torderel.Model.Revit.UserData;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace torderel.ViewModel
{
    public class SandwichAnchorViewModel : BaseViewModel
    {
        public int Id { get; set; }
        public string SandwichName { get; set; }
        public string Insulation { get; set; }
        public string Substrate { get; set; }

        /// <summary>
        /// Anchors is the full list that AnchorViewModel filters by schema into SelectedAnchors.
        /// </summary>
        public List<Anchor> Anchors { get; set; }

        private ObservableCollection<Anchor> selectedAnchors;
        public ObservableCollection<Anchor> SelectedAnchors
        {
            get { return selectedAnchors; }
            set
            {
                selectedAnchors = value;
                RaisePropertyChangedEvent("SelectedAnchors");
            }
        }

        private Anchor selectedAnchor;
        public Anchor SelectedAnchor
        {
            get { return selectedAnchor; }
            set
            {
                selectedAnchor = value;

                // Applying the rule here as well means a previously entered NrkUser carries over
                // to a newly selected anchor. The previously selected anchor keeps the Nrk it was
                // given.
                if (selectedAnchor != null)
                {
                    if (NrkUser > 0 && NrkUser < selectedAnchor.InSituForce)
                    {
                        selectedAnchor.Nrk = NrkUser;
                    }
                    else
                    {
                        selectedAnchor.Nrk = selectedAnchor.InSituForce;
                    }
                }

                RaisePropertyChangedEvent("SelectedAnchor");
            }
        }

        private double nrkUser;
        public double NrkUser
        {
            get { return nrkUser; }
            set
            {
                // Takes effect on the selected anchor at once. Zero or less restores InSituForce.
                nrkUser = value;

                if (SelectedAnchor != null)
                {
                    if (nrkUser > 0 && nrkUser < SelectedAnchor.InSituForce)
                    {
                        SelectedAnchor.Nrk = nrkUser;
                    }
                    else
                    {
                        SelectedAnchor.Nrk = SelectedAnchor.InSituForce;
                    }
                }

                RaisePropertyChangedEvent("NrkUser");
            }
        }
    }
}
