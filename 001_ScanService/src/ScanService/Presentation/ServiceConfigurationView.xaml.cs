using Taltatec.Vanguard.ScanService.Interfaces;
using System;
using System.Windows;

namespace Taltatec.Vanguard.ScanService.Presentation
{
    public partial class ServiceConfigurationView : Window
    {
        public ServiceConfigurationView()
        {
            Loaded += (s, e) =>
            {
                var closable = DataContext as IClosable;
                if (closable != null)
                {
                    closable.CloseRequest += CloseServiceCongigurationView;
                }
            };

            InitializeComponent();
        }

        private void CloseServiceCongigurationView(object sender, EventArgs args)
        {
            Close();
        }
    }


}
