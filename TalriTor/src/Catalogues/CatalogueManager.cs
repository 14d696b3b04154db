/*
 * Holds the fixed list of ribbon catalogues and drives them. The constructor builds the instances
 * once, so CreateCommands and UpdateLocalizations both act on the same objects. CreateCommands
 * adds each catalogue's button to a Revit ribbon panel in list order, putting a separator first
 * where a catalogue asks for one.
 */
using Autodesk.Revit.UI;
using TalriTor.Catalogues.Commands;
using System.Collections.Generic;

namespace TalriTor.Catalogues
{
    public class CatalogueManager
    {
        private IEnumerable<BaseCatalogue> Catalogues { get; set; }

        /// <summary>
        /// Catalogues must exist before CreateCommands or UpdateLocalizations is called, so they
        /// are built here.
        /// </summary>
        public CatalogueManager()
        {
            LoadCatalogues();
        }

        private void LoadCatalogues()
        {
            // The order of this array is the order of the buttons on the panel.
            Catalogues = new BaseCatalogue[]
            {
                new MaterialCatalogue(),
                new PaletteCatalogue(),
                new SandwichCatalogue(),
                new ObjectCatalogue(),
                new CadastreCatalogue(),
                new DetailCatalogue(),
                new ReportCatalogue(),
                new DataVerificationCatalogue(),
                new WindLoadCatalogue(),
                new SettingCatalogue()
            };
        }

        /// <summary>
        /// Of the catalogues shown, CadastreCatalogue and SettingCatalogue ask for a separator, so
        /// each starts a new group on the panel.
        /// </summary>
        public void CreateCommands(RibbonPanel ribbonPanel)
        {
            foreach (var catalogue in Catalogues)
            {
                if (catalogue.HasSeparatorBefore)
                {
                    ribbonPanel.AddSeparator();
                }
                catalogue.CreateButton(ribbonPanel);
            }
        }

        public void UpdateLocalizations()
        {
            foreach (var catalogue in Catalogues)
            {
                catalogue.UpdateLocalizations();
            }
        }
    }
}
