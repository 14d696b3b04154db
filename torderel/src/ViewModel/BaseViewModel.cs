/*
 * Base class for view models and serialized data objects. It supplies property-change
 * notification, a close command that raises OnRequestClose for the hosting window, localized
 * strings from AnchorSettings, and helpers for opening files and showing message boxes.
 */
using torderel.ViewModel.Command;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;

namespace torderel.ViewModel
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event EventHandler OnRequestClose;

        /// <summary>
        /// XmlIgnore keeps these UI members out of the XML of serialized subclasses such as Anchor.
        /// </summary>
        [XmlIgnore]
        public ICommand CloseWindowCommand { get; private set; }

        [XmlIgnore]
        public Dictionary<string, string> Strings { get; private set; }

        public BaseViewModel()
        {
            // Every derived object, including those the XmlSerializer creates, reads
            // AnchorSettings.Instance when it is constructed.
            this.Strings = AnchorSettings.Instance.Strings;
            this.CloseWindowCommand = new VoidCommand(this.CloseWindow);
        }

        protected void CloseWindow()
        {
            // Does nothing when no handler is attached.
            this.OnRequestClose?.Invoke(this, new EventArgs());
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChangedEvent(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Otevře soubor s předvolenou aplikací
        /// </summary>
        /// <param name="fileName"></param>
        protected void OpenFile(string fileName)
        {
            try
            {
                // Failures, such as a missing file, are shown as an error message and not thrown.
                Process.Start(fileName);
            }
            catch (Exception ex)
            {
                this.ShowErrorMsg(ex.Message);
            }
        }

        protected void ShowErrorMsg(string msg)
        {
            // The caption is a fixed string and is not taken from Strings.
            MessageBox.Show(msg, "Chyba", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        protected void ShowInfoMsg(string msg)
        {
            MessageBox.Show(msg, "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
    }
}
