/*
 * Holds settings for one account, keyed by a Guid, and raises PropertyChanged when a setter
 * changes a value. Each setter compares first and returns early on an equal value, so listeners
 * see only real changes. Equals and GetHashCode come from a property-by-property comparer that
 * skips Theme. GetCopy rebuilds an instance through the constructor, then sets Theme.
 */
using Equ;
using System;
using System.ComponentModel;

namespace ValsaNix
{
    public class AccountSetting : INotifyPropertyChanged
    {
        bool _autoLogin;
        bool _filterByDevice;

        bool _loadWithPredifnedOrientation;
        bool _offlineMode;
        string _rootId;

        VelreBex.Model.Theme _theme;

        Guid identifier;

        /// <summary>
        /// Theme is not a constructor parameter, so a new instance starts with the default Theme
        /// until it is set.
        /// </summary>
        public AccountSetting(Guid identifier, bool autoLogin = true, bool filterByDevice = false,
            bool loadWithPreDefinedOrientation = true, bool offlineMode = true, string rootID = null)
        {
            // Values are assigned through the properties, so each change fires PropertyChanged,
            // but no handler can be attached yet.
            Identifier = identifier;

            AutoLogin = autoLogin;
            FilterByDevice = filterByDevice;
            LoadWithPredifnedOrientation = loadWithPreDefinedOrientation;
            OfflineMode = offlineMode;
            RootId = rootID;
        }

        public bool AutoLogin
        {
            get => _autoLogin;
            set
            {
                // Setting the current value again returns here without raising an event.
                if (_autoLogin == value) return;
                _autoLogin = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AutoLogin)));
            }
        }

        public bool FilterByDevice
        {
            get => _filterByDevice;
            set
            {
                if (_filterByDevice == value) return;
                _filterByDevice = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FilterByDevice)));
            }
        }

        public bool LoadWithPredifnedOrientation
        {
            get => _loadWithPredifnedOrientation;
            set
            {
                if (_loadWithPredifnedOrientation == value) return;
                _loadWithPredifnedOrientation = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LoadWithPredifnedOrientation)));
            }
        }

        public bool OfflineMode
        {
            get => _offlineMode;
            set
            {
                if (_offlineMode == value) return;
                _offlineMode = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(OfflineMode)));
            }
        }

        public string RootId
        {
            get => _rootId;
            set
            {
                // Ordinal comparison treats two nulls as equal, so assigning null over null raises
                // no event.
                if (string.Equals(_rootId, value, StringComparison.Ordinal)) return;
                _rootId = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RootId)));
            }
        }

        /// <summary>
        /// The attribute keeps Theme out of Equals and GetHashCode, so two settings that differ
        /// only in theme compare equal.
        /// </summary>
        [MemberwiseEqualityIgnore]
        public VelreBex.Model.Theme Theme
        {
            get => _theme;
            set
            {
                if (Equals(_theme, value)) return;
                _theme = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Theme)));
            }
        }

        public Guid Identifier
        {
            get => identifier;
            set
            {
                if (identifier == value) return;
                identifier = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Identifier)));
            }
        }

        static readonly MemberwiseEqualityComparer<AccountSetting> Comparer =
                 MemberwiseEqualityComparer<AccountSetting>.ByProperties;

        public override bool Equals(object obj)
        {
            // Any object that is not an AccountSetting casts to null and is compared as null.
            return Comparer.Equals(this, obj as AccountSetting);
        }

        public override int GetHashCode()
        {
            // The hash follows the mutable compared properties, so an instance used as a
            // dictionary key or set member must not change them while stored.
            return Comparer.GetHashCode(this);
        }

        public AccountSetting GetCopy()
        {
            // The copy compares equal to the original, since every compared property is passed
            // through.
            return new AccountSetting(Identifier, AutoLogin, FilterByDevice, LoadWithPredifnedOrientation, OfflineMode, RootId) { Theme = Theme };
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            // Reading the delegate into a local first means a handler removed between the null
            // check and the call cannot cause a null invocation.
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, eventArgs);
            }
        }
    }
}
