/*
 * Data holder pairing a schema index with the display letter and name that
 * AnchorViewModel.GetSchema assigns.
 */
namespace torderel.ViewModel.HelperClass
{
    public class AnchorSchema
    {
        public int Index { get; set; }

        public char Character { get; set; }

        public string Name { get; set; }
    }
}
