/*
 * Holds the stamp start number for characteristics, kept between a minimum read from settings and
 * 999999, and exposes commands that reset it. Initialize must run after the injected services are
 * set, because it subscribes to events, seeds the number and listens for changes to the
 * start-value setting. A closed project, updated characteristic tags or a changed start value each
 * return the number to the minimum. The reset-to-last command instead continues after the last
 * number used for the current prefix and postfix.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic.Events;
using Telvatec.Syretia.Ui.SharedViewModels;
using Ninject;
using System;
using System.Windows.Input;

namespace Telvatec.Syretia.Logic
{
    public class CharacteristicNumberService : ViewModelBase, IInitializable, ICharacteristicNumberService,
        ISubscriber<ProjectClosedEvent>, ISubscriber<CharacteristicTagsUpdatedEvent>
    {
        private int _startNumber;

        public CharacteristicNumberService()
        {
            ResetStartNumberCommand = new DirectCommand(_ =>
            {
                StartNumber = MinStartNumber;
            });

            ResetStartNumberToLastCommand = new DirectCommand(_ =>
            {
                ResetStartNumberToLast();
            });
        }

        [Inject]
        public ISettingsManager SettingsManager { get; set; }

        [Inject]
        public IEventAggregator EventAggregator { get; set; }

        [Inject]
        public ICharacteristicLogic CharacteristicLogic { get; set; }

        public void Initialize()
        {
            EventAggregator.SubscribeEvent(this);
            StartNumber = MinStartNumber;
            SettingsManager.Settings.DefaultStampStartValue.OnValueChanged += StartValueSetting_OnValueChanged;
        }

        public ICommand ResetStartNumberCommand { get; }

        public ICommand ResetStartNumberToLastCommand { get; }

        /// <summary>
        /// Example: a last used number of 41 with an increment of 1 gives 42. Any exception from
        /// the lookup falls back to the minimum.
        /// </summary>
        private void ResetStartNumberToLast()
        {
            try
            {
                StartNumber = CharacteristicLogic.GetLastUsedNumber(Prefix, Postfix) +
                              SettingsManager.Settings.DefaultStampIncrementSetting.Value;
            }
            catch
            {
                StartNumber = MinStartNumber;
            }
        }

        public void OnEventHandler(ProjectClosedEvent e)
        {
            // Events without a closed project leave the number unchanged.
            if (e?.ClosedProject == null) return;
            StartNumber = MinStartNumber;
        }

        /// <summary>
        /// Negative setting values clamp to zero, so -5 gives 0.
        /// </summary>
        public int MinStartNumber => Math.Max(SettingsManager.Settings.DefaultStampStartValue, 0);

        public int MaxStartNumber => 999999;

        public int StartNumber
        {
            get => _startNumber;
            set
            {
                // Out-of-range values are dropped silently, so the previous number stays and no
                // change is raised.
                if (value < MinStartNumber)
                {
                    return;
                }

                if (value > MaxStartNumber)
                {
                    return;
                }

                SetProperty(ref _startNumber, value);
            }
        }

        private string _prefix;

        public string Prefix
        {
            // While no prefix has been assigned, each read returns the current setting.
            get => _prefix ?? SettingsManager.Settings.StampPrefix;
            set => SetProperty(ref _prefix, value);
        }

        private string _postfix;

        public string Postfix
        {
            get => _postfix ?? SettingsManager.Settings.StampPostfix;
            set => SetProperty(ref _postfix, value);
        }
        public void OnEventHandler(CharacteristicTagsUpdatedEvent e)
        {
            StartNumber = MinStartNumber;
        }

        void StartValueSetting_OnValueChanged(object sender, Int32 newValue)
        {
            StartNumber = MinStartNumber;
            // The minimum is computed rather than stored, so bindings learn of its change only
            // from this explicit notification.
            OnPropertyChanged(nameof(MinStartNumber));
        }
    }
}
