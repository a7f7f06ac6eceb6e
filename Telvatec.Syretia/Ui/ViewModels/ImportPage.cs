/*
 * View model for one page in an import view, holding its layers, preview images, rotation and
 * current zoom/pan transform. Layers added to the page are watched so that changing any layer
 * re-raises the aggregate AllLayers property and fires Invalidated. The same Invalidated callback
 * also fires after each rotation, so a listener can re-render the page from either kind of change.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;

namespace Telvatec.Syretia.Ui.ViewModels
{
    // ReSharper disable once InconsistentNaming
    public class ImportPage : ViewModel
    {
        private bool _isSelected;
        /// <summary>
        /// Starts as the identity so that IsCurrentViewTransformIdentity is true before any zoom or
        /// pan is applied.
        /// </summary>
        private Transform _currentViewTransform = Transform.Identity;
        private int _rotation;
        private Preview _preview;
        private Preview _previewHighResolution;
        private bool _showLayers;

        public ImportPage()
        {
            // Only Add is handled: each new Layer gets a PropertyChanged handler, and the handler
            // is not detached by any other action.
            this.Layers.CollectionChanged += (sender, args) =>
            {
                switch (args.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        foreach (var newItem in args.NewItems)
                        {
                            if (newItem is Layer layer)
                                layer.PropertyChanged += (o, e) =>
                                {
                                    // Any layer property change may flip the all-selected state,
                                    // so AllLayers is re-announced each time.
                                    this.OnPropertyChanged(nameof(AllLayers));
                                    Invalidated?.Invoke(this, System.EventArgs.Empty);
                                };
                        }
                        break;
                }
            };
            // The CurrentViewTransform setter does not raise a change for the property itself, so
            // the command raises it explicitly for the view to pick up the identity transform.
            ResetViewCommand = new DirectCommand(_ =>
            {
                CurrentViewTransform = Transform.Identity;
                OnPropertyChanged(nameof(CurrentViewTransform));
            }
            );
            RotatePageCommand = new DirectCommand(_ =>
            {
                // Rotates counter-clockwise in 90 degree steps and keeps the value in 0..270; for
                // example 0 - 90 = -90, which becomes 270.
                PageRotation -= 90;
                if (PageRotation < 0)
                    PageRotation += 360;
                Invalidated?.Invoke(this, System.EventArgs.Empty);
            }
            );
        }
        public string Name { get; set; }
        public int Number { get; set; }
        public string Description { get; set; }
        public string WarningOverlay { get; set; }
        public Visibility LayerSelectionVisible { get; set; }

        public ObservableCollection<Layer> Layers { get; } = new ObservableCollection<Layer>();

         public bool AllLayers
        {
            // True only when every layer is selected; an empty collection also yields true because
            // All returns true for no elements.
            get => Layers?.All(l => l.IsSelected) == true;
            set
            {
                // Setting each layer triggers that layer's own PropertyChanged handler, which
                // re-raises AllLayers.
                foreach (var layer in Layers)
                    layer.IsSelected = value;
            }
        }

        public bool ShowLayers
        {
            get => _showLayers;
            set => SetProperty(ref _showLayers, value);
        }

        public int PageRotation
        {
            get => _rotation;
            set => SetProperty(ref _rotation, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public Preview Preview
        {
            get => _preview;
            set => SetProperty(ref _preview, value);
        }

        public Preview PreviewHighResolution
        {
            get => _previewHighResolution;
            set => SetProperty(ref _previewHighResolution, value);
        }

        public Transform CurrentViewTransform
        {
            get => _currentViewTransform;
            // Stores the value without a change check and notifies only the two derived
            // properties.
            set
            {
                _currentViewTransform = value;
                OnPropertyChanged(nameof(IsCurrentViewTransformIdentity));
                OnPropertyChanged(nameof(IsCurrentViewMacro));
            }
        }

        public bool IsCurrentViewTransformIdentity => CurrentViewTransform.Value.IsIdentity;

        /// <summary>
        /// True when the M11 entry exceeds 1; for example a ScaleTransform with ScaleX 2 gives M11
        /// = 2, so this returns true, while the identity gives 1 and returns false.
        /// </summary>
        public bool IsCurrentViewMacro => CurrentViewTransform.Value.M11 > 1;


        public ICommand ResetViewCommand { get; set; }
        public ICommand RotatePageCommand { get; set; }

        /// <summary>
        /// A public delegate field rather than an event, so subscribers attach with += and it is
        /// invoked with a null check.
        /// </summary>
        public System.EventHandler Invalidated;
    }
}
