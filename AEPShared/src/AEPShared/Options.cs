using AEPShared.Classes.Options;

namespace AEPShared
{
    /// <summary>
    /// All program options, stored as "Options.json" in the application data folder. A missing or
    /// unreadable file gives the defaults.
    /// </summary>
    public class Options
    {
        public const string cFileName = "Options.json";

        private static readonly object _lock = new object();
        private static Options _instance;
        private static bool _isLoading;

        public OptionsGeneral General { get; set; } = new OptionsGeneral();
        public OptionsLog Log { get; set; } = new OptionsLog();
        public OptionsNotifications Notifications { get; set; } = new OptionsNotifications();
        public OptionsOutlook Outlook { get; set; } = new OptionsOutlook();
        public OptionsProcessing Processing { get; set; } = new OptionsProcessing();
        public OptionsFilter Filter { get; set; } = new OptionsFilter();

        public static Options Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        // Errors while loading are logged, and logging reads the options: that
                        // inner call gets the defaults instead of loading again.
                        if (_isLoading)
                        {
                            return new Options();
                        }
                        _isLoading = true;
                        try
                        {
                            _instance = Load();
                        }
                        finally
                        {
                            _isLoading = false;
                        }
                    }
                    return _instance;
                }
            }
        }

        private static Options Load()
        {
            new Serializer(AppData.GetAppDataPath(cFileName)).Load(out Options value);
            return value ?? new Options();
        }

        /// <summary>
        /// Reads the file again, so changes the main program saved in the meantime take effect.
        /// </summary>
        public void Reload()
        {
            Options options;
            lock (_lock)
            {
                _isLoading = true;
                try
                {
                    options = Load();
                }
                finally
                {
                    _isLoading = false;
                }
            }
            General = options.General ?? new OptionsGeneral();
            Log = options.Log ?? new OptionsLog();
            Notifications = options.Notifications ?? new OptionsNotifications();
            Outlook = options.Outlook ?? new OptionsOutlook();
            Processing = options.Processing ?? new OptionsProcessing();
            Filter = options.Filter ?? new OptionsFilter();
        }
    }
}
