/*
 * Code-behind for the configuration window, which closes itself when a data context that
 * implements IClosable raises CloseRequest.
 */
using Taltatec.Vanguard.ScanService.Interfaces;
using System;
using System.Windows;

namespace Taltatec.Vanguard.ScanService.Presentation
{
    public partial class ServiceConfigurationView : Window
    {
        public ServiceConfigurationView()
        {
            // DataContext is read on Loaded rather than in the constructor, so a context assigned
            // after construction is still picked up; a context that is not IClosable is never
            // subscribed.
            Loaded += (s, e) =>
            {
                var closable = DataContext as IClosable;
                if (closable != null)
                {
                    closable.CloseRequest += CloseServiceConfigurationView;
                }
            };

            InitializeComponent();
        }

        private void CloseServiceConfigurationView(object sender, EventArgs args)
        {
            Close();
        }
    }


}
