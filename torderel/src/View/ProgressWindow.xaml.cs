/*
 * Small window with a progress bar and a "text: N %" label, updated through UpdateProgress. When a
 * language code is passed, the window is recoloured, loses its image and is shrunk. Without one,
 * it loads the image path from AnchorSettings and takes the language from App.Lang. The language
 * picks the Czech, Spanish or English label prefix, with English for any other code.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace torderel.View
{
    public partial class ProgressWindow : Window
    {
        public ProgressWindow(string lang = null)
        {
            InitializeComponent();

            if (lang != null)
            {
                progressBar.Foreground = new SolidColorBrush(Color.FromRgb(93, 215, 212)); // MODRÁ

                // dlouho jsem chtěl vygumovat obrázek, takže jsem tě proto nastavil stejný na 0,
                // aby tu borderline nebyla
                img.Height = 0;

                // narovnám mi to okno
                Height = 64;
            }
            else
            {
                // The image path is used as an absolute URI, so it must be a full path or URI
                // string.
                img.Source = BitmapFrame.Create(new Uri(AnchorSettings.Instance.ProgressImage));
            }
            
            progressBar.IsIndeterminate = false;

            if (lang == null)
            {
                lang = App.Lang;
            }

            // Text must be set before SetLabel(0), so the first label already reads, for example,
            // "Generating: 0 %".
            if (lang == "cs")
            {
                Text = "Vygenerováno";
            }
            else if (lang == "es")
            {
                Text = "Generando";
            }
            else
            {
                Text = "Generating";
            }

            SetLabel(0);
        }

        public string Text { get; set; }

        public void UpdateProgress(double value, double max)
        {
            // Invoke runs the update synchronously on the bar's dispatcher at Background priority,
            // so callers on other threads can report progress.
            progressBar.Dispatcher.Invoke(new Action(
                () =>
                    {
                        progressBar.Maximum = max;
                        progressBar.Value = value;
                        // The percentage is truncated. For example, value 37 with max 120 gives
                        // 30.83, which is shown as 30.
                        SetLabel((int)((progressBar.Value / progressBar.Maximum) * 100));
                    }),
                DispatcherPriority.Background);
        }

        private void SetLabel(int percent)
        {
            label.Content = string.Format("{0}: {1} %", Text, percent);
        }
    }
}
