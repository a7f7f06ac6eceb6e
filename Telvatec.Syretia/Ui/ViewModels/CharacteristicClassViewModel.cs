/*
 * Wraps one characteristic class for display and for picking the class that the shared stamp tool
 * applies. Localizer and ToolManager are injected as properties, so Initialize must run after
 * injection; it subscribes to culture changes that refresh Name and Description, and
 * DisposeManaged unsubscribes. Selecting writes this instance into StampTool.StampAsClass, and
 * IsCurrentStampClass compares class Ids against that shared value. Symbol and SymbolComplement
 * turn the class's FriendlyName into short display strings, and equality goes by class Id.
 */
using System;
using System.Windows.Input;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.ToolManager;
using Telvatec.Syretia.Ui.ViewModels.ToolManager.Tools;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels
{
    public class CharacteristicClassViewModel : ViewModel, IEquatable<CharacteristicClassViewModel>
    {
        private ICommand _selectClassCommand;
        private string _name;
        private string _description;

        [Inject]
        public ILocalization Localizer { get; set; }

        [Inject]
        public ToolManager.ToolManager ToolManager { get; set; }

        private StampTool StampTool => ToolManager.StampTool;

        public CharacteristicClassViewModel(CharacteristicClass characteristicClass)
        {
            CharacteristicClass = characteristicClass;
        }

        public override void Initialize()
        {
            base.Initialize();
            Localizer.SubscribeCultureChangedEvent(OnCultureChanged);
            UpdateLocalizedProperties();
        }

        protected override void DisposeManaged()
        {
            base.DisposeManaged();
            Localizer.UnsubscribeCultureChangedEvent(OnCultureChanged);
        }

        /// <summary>
        /// The command is built on first access and reused afterwards.
        /// </summary>
        public ICommand SelectClassCommand => _selectClassCommand ??= new DirectCommand(SelectClass, null);

        public virtual void SelectClass(object parameter)
        {
            StampTool.StampAsClass = this;
            // Only this instance raises the change; a previously selected instance keeps showing
            // as current until UpdateCurrentStampClass is called on it.
            OnPropertyChanged(nameof(IsCurrentStampClass));
        }

        public virtual bool IsCurrentStampClass
        {
            // The result is true when both sides lack an Id, for example when no stamp class is
            // set and this instance wraps no class.
            get => StampTool.StampAsClass?.CharacteristicClass?.Id == CharacteristicClass?.Id;
            set
            {
                // Assigning false does not clear the stamp tool's selection; it only raises the
                // change notification.
                if (value)
                {
                    StampTool.StampAsClass = this;
                }
                OnPropertyChanged(nameof(IsCurrentStampClass));
            }
        }

        /// <summary>
        /// Lets an owner refresh the binding after another instance has changed StampAsClass.
        /// </summary>
        public virtual void UpdateCurrentStampClass()
        {
            OnPropertyChanged(nameof(IsCurrentStampClass));
        }

        public CharacteristicClass CharacteristicClass { get; }

        public virtual string Symbol
        {
            get
            {
                // Upper-casing makes the match ignore case. A null class or null FriendlyName
                // yields "Auto". The diameter cases keep GetSymbol unchanged. The default case
                // strips every space, ⌀ and capital S, so a symbol "S⌀ X" becomes "X".
                return CharacteristicClass?.FriendlyName?.ToUpper() switch
                {
                    "ROUGHNESSRA" => "Ra",
                    "ROUGHNESSRZ" => "Rz",
                    "XCOORDINATE" => "X",
                    "YCOORDINATE" => "Y",
                    "ZCOORDINATE" => "Z",
                    "DIAMETER" or "SPHERICALDIAMETER" => CharacteristicClass.GetSymbol(),
                    null => "Auto",
                    _ => CharacteristicClass.GetSymbol().Replace(" ", "").Replace("⌀","").Replace("S", "")
                };
            }
        }

        public virtual string SymbolComplement
        {
            get
            {
                // Supplies the modifier shown beside Symbol. Any unlisted name, including a null
                // one, gives an empty string.
                return CharacteristicClass?.FriendlyName?.ToUpper() switch
                {
                    "SLOPEGRADIENTPERCENT" or "TAPERINGPERCENT" => "%",
                    "COAXILITY" or "AXIALRUNOUT" or "COMPLETEAXIALRUNOUT" => "A",
                    "COAXIALITYDIAMETER" => "A⌀",
                    "STRAIGHTNESSDIAMETER" or "PARALLELISMDIAMETER" or "INCLINATIONDIAMETER" 
                        or "PERPENDICULARITYDIAMETER" or "POSITIONDIAMETER" or "CONCENTRICITYDIAMETER" => "⌀",
                    "POSITIONSPHERICALDIAMETER" => "S⌀",
                    _ => string.Empty
                };
            }
        }

        public virtual string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public virtual string Description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        private void OnCultureChanged(object sender, EventArgs e)
        {
            UpdateLocalizedProperties();
        }

        private void UpdateLocalizedProperties()
        {
            // With no class, Name and Description both become null.
            var localizedClass = CharacteristicClass?.GetLocalizedProperties();
            Name = localizedClass?.Name;
            Description = localizedClass?.Description;
        }

        public bool Equals(CharacteristicClassViewModel other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Two instances that both wrap no class compare equal, since null equals null here.
            return CharacteristicClass?.Id == other.CharacteristicClass?.Id;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // This overload requires identical runtime types, while the typed overload above
            // accepts any CharacteristicClassViewModel.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return Equals((CharacteristicClassViewModel)obj);
        }

        public override int GetHashCode()
        {
            return CharacteristicClass?.GetHashCode() ?? 0;
        }
    }
}
