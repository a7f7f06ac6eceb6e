/*
 * Holds one page preview of a given size while it is rendered in the background; it reports
 * loading until an image is assigned from any thread.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;

namespace Telvatec.Syretia.Ui.ViewModels
{
    public class Preview : ViewModel
    {
        public ImportPage Page { get; set; }

        private bool _isLoading = true;
        public bool IsLoading
        {
            get => _isLoading;
            set { SetProperty(ref _isLoading, value); }
        }

        private BitmapSource _image;
        public BitmapSource Image
        {
            get => _image;
            set
            {
                // Setting the image and clearing IsLoading both run on the UI dispatcher, after
                // the setter has returned.
                Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
                {
                    IsLoading = false;
                    SetProperty(ref _image, value);
                }));
            }
        }

        public Size Size { get; set; }
    }
}
