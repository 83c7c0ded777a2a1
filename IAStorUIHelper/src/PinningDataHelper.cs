using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.CompilerServices;
using Intel.SmartPin;
using Intel.SmartPinLib;
using Intel.SmartPinLib.ProfileManager;
using System.Text;
using IWshRuntimeLibrary;
using Microsoft.Win32;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows;
using IntelVisualDesign;
using System.Globalization;
using System.Security;
using System.Drawing;
using System.Resources;
using IAStorUIHelper.L10N;

namespace IAStorUIHelper
{
    /// <summary>
    /// Provides access to the system's current Pinning Profile. Method Use: 
    /// 1) Create new instance
    /// 2) Call Initialize()
    /// 3) Get the pinned size using CurrentPinnedSize property.
    /// 4) Get and Set pin style using DisplayStyle property.
    /// 5) Switch to another profile using method: ChangeProfile(profile).
    /// 6) Listen to the PropertyChanged event to receive notification of property changes
    /// </summary>
    public class PinningDataHelper : INotifyPropertyChanged
    {
        const string PROFILES = "PROFILES";
        const string CUSTOMSETS = "CUSTOMSETS";

        #region Member variables
        PinningSizeDisplay displayStyle;
        AppSizeToStringUnitsConverter sizeConverter = new AppSizeToStringUnitsConverter();
        BackgroundWorker worker = null;
        ProfileInfoItem nextProfile = null;
        #endregion

        #region Public - Constructors/Initialize
        public PinningDataHelper()
        {
            AllUnacceleratedApps = new ApplicationItemList();
            UnacceleratedApps = new ApplicationItemList();
            CustomFileSets = new ApplicationItemList();
            UnacceleratedItems = new ObservableCollection<ApplicationItem>();
            sizeConverter = new AppSizeToStringUnitsConverter();
        }

        /// <summary>
        /// Creates profile manager and loads all availble profiles.
        /// </summary>
        /// <returns>true - on sucess</returns>
        public bool Initialize()
        {
            // Add all application shortcuts: some may end up not being accelerable. 
            InitAppListItems();

            // Created after the shortcut scan, which does not use it. UpdateUnacceleratedLists
            // below needs both the scanned list and this manager, so it must run last.
            ProfMan = new ProfileManager();

            // listen for custom file set changes
            ProfMan.CustomFileSets.CollectionChanged += new NotifyCollectionChangedEventHandler(CustomFileSets_CollectionChanged);

            // Without a current profile, no handlers are attached here. They are attached once
            // ChangeProfile enables a profile.
            if (ProfMan.CurrentProfile != null)
            {
                // listen for changes on the profile
                ProfMan.CurrentProfile.Applications.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Applications_CollectionChanged);
                ProfMan.CurrentProfile.ProfileInfo.PropertyChanged += new PropertyChangedEventHandler(ProfileInfo_PropertyChanged);
            }

            // Update who is unaccelerated
            UpdateUnacceleratedLists();

            // Always true. A failed shortcut scan is swallowed inside InitAppListItems and only
            // leaves the app list shorter.
            return true;
        }
        #endregion

        #region Public Properties

        #region Profile Manager

        public ProfileManager ProfMan { get; private set; }
        #endregion
        #region Display style (percent or size) and values

        /// <summary>
        /// Gets/Sets current display style: percentage or size.
        /// </summary>
        public PinningSizeDisplay DisplayStyle
        {
            get
            {
                return displayStyle;
            }
            // There is no equality check, so assigning the same style still raises notifications.
            // All the size properties are raised because each one is computed from the style.
            set
            {
                displayStyle = value;
                OnPropertyChanged("DisplayStyle");
                OnPropertyChanged("SizeDisplayShort");
                OnPropertyChanged("SizeDisplayLong");
                OnPropertyChanged("CurrentPinnedSize");
                OnPropertyChanged("CurrentGraphicPinnedSize");
            }
        }

        /// <summary>
        /// Unlike the other size properties, this one does not need a current profile. It shows the
        /// whole cache in bytes through the size converter.
        /// </summary>
        public string TotalCacheSizeDisplay
        {
            get
            {
                ulong cacheSize = SmartPinClass.GetCacheSize();
                return sizeConverter.Convert(cacheSize, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture) as string;
            }
        }

        /// <summary>
        /// Gets a short string to display the cache size to the user
        /// </summary>
        /// <returns>A string displaying the cache size to the user</returns>
        public string SizeDisplayShort
        {
            get
            {
                string size = "";

                // This is empty with no current profile, and also for any style not listed below.
                if (null != ProfMan.CurrentProfile)
                {
                    // convert displayStyle to string
                    switch (DisplayStyle)
                    {
                        // The Percent styles pass the number straight to the format string. The
                        // Space styles first turn the byte count into a unit string.
                        case PinningSizeDisplay.PercentFree:
                            size = string.Format(CultureInfo.CurrentCulture, L10N.IAStorUIHelper.UH_9_5_2, this.CurrentPinnedSize);
                            break;

                        case PinningSizeDisplay.PercentFull:
                            size = string.Format(CultureInfo.CurrentCulture, L10N.IAStorUIHelper.UH_9_5_1, this.CurrentPinnedSize);
                            break;

                        case PinningSizeDisplay.SpaceFree:
                            size = string.Format(CultureInfo.CurrentCulture, L10N.IAStorUIHelper.UH_9_5_4, sizeConverter.Convert(this.CurrentPinnedSize, typeof(string), null, CultureInfo.CurrentCulture));
                            break;

                        case PinningSizeDisplay.SpaceUsed:
                            size = string.Format(CultureInfo.CurrentCulture, L10N.IAStorUIHelper.UH_9_5_3, sizeConverter.Convert(this.CurrentPinnedSize, typeof(string), null, CultureInfo.CurrentCulture));
                            break;
                    }
                }

                return size;
            }
        }

        /// <summary>
        /// Gets the string to display the cache size the user in a report format.
        /// </summary>
        /// <returns>A string displaying the cache size to the user</returns>
        public string SizeDisplayLong
        {
            get
            {
                string size = "";

                // This follows the same rules as SizeDisplayShort but uses the report-format
                // strings.
                if (null != ProfMan.CurrentProfile)
                {
                    // convert displayStyle to string
                    switch (DisplayStyle)
                    {
                        case PinningSizeDisplay.PercentFree:
                            size = string.Format(CultureInfo.CurrentCulture, L10N.IAStorUIHelper.UH_9_5_11, this.CurrentPinnedSize);
                            break;

                        case PinningSizeDisplay.PercentFull:
                            size = string.Format(CultureInfo.CurrentCulture, L10N.IAStorUIHelper.UH_9_5_10, this.CurrentPinnedSize);
                            break;

                        case PinningSizeDisplay.SpaceFree:
                            size = string.Format(CultureInfo.CurrentCulture, L10N.IAStorUIHelper.UH_9_5_13, sizeConverter.Convert(this.CurrentPinnedSize, typeof(string), null, CultureInfo.CurrentCulture));
                            break;

                        case PinningSizeDisplay.SpaceUsed:
                            size = string.Format(CultureInfo.CurrentCulture, L10N.IAStorUIHelper.UH_9_5_12, sizeConverter.Convert(this.CurrentPinnedSize, typeof(string), null, CultureInfo.CurrentCulture));
                            break;
                    }
                }

                return size;
            }
        }

        /// <summary>
        /// Returns the amount of free space. Will return 0 if the used size is not less than the cache size.
        /// </summary>
        /// <returns>The amount of free space available for pinning</returns>
        public ulong CurrentFreeSize
        {
            get
            {
                ulong freeSize = 0;
                if (null != ProfMan.CurrentProfile)
                {
                    ulong totalCacheSize = SmartPinClass.GetCacheSize();
                    ulong usedCacheSize = Convert.ToUInt64(ProfMan.CurrentProfile.ProfileInfo.ActualSize);

                    // Clamped for the same reason. For example, a cache of 100 with 120 used
                    // returns 0 rather than wrapping.
                    if (totalCacheSize > usedCacheSize)
                        freeSize = totalCacheSize - usedCacheSize;
                }
                return freeSize;
            }
        }

        /// <summary>
        /// The unit depends on DisplayStyle: a percent (0 to 100) for the Percent styles and bytes
        /// for the Space styles. It is 0 with no current profile.
        /// </summary>
        public ulong CurrentPinnedSize
        {
            get
            {
                ulong pinnedSize = 0;
                if (null != ProfMan.CurrentProfile)
                {
                    ulong totalCacheSize = SmartPinClass.GetCacheSize();
                    ulong actualCacheSize = Convert.ToUInt64(ProfMan.CurrentProfile.ProfileInfo.ActualSize);
                    ulong percent = GetCurrentPercentFull();
                    switch (this.DisplayStyle)
                    {
                        case PinningSizeDisplay.PercentFree:
                            // Clamped like SpaceFree: more used than the cache holds is 0 free.
                            pinnedSize = (percent < 100) ? 100 - percent : 0;
                            break;
                        case PinningSizeDisplay.PercentFull:
                            pinnedSize = percent;
                            break;
                        case PinningSizeDisplay.SpaceFree:
                            // Clamped so that the unsigned subtraction cannot wrap when the used
                            // size exceeds the cache size.
                            if (totalCacheSize < actualCacheSize) pinnedSize = 0;
                            else
                                pinnedSize = totalCacheSize - actualCacheSize;
                            break;
                        case PinningSizeDisplay.SpaceUsed:
                            pinnedSize = actualCacheSize;
                            break;
                    }                             
                }
                return pinnedSize;
            }
        }

        /// <summary>
        /// Always a percentage, whatever the style. The two Free styles give the free share, 100
        /// minus full, and the other styles give the full share. This lets a gauge show byte modes
        /// as well.
        /// </summary>
        public ulong CurrentGraphicPinnedSize
        {
            get
            {
                ulong percent = GetCurrentPercentFull();
                switch (this.DisplayStyle)
                {
                    case PinningSizeDisplay.PercentFree:
                    case PinningSizeDisplay.SpaceFree:
                        percent = (percent < 100) ? 100 - percent : 0;
                        break;
                }
                return percent;
            }
        }

        /// <summary>
        /// Returns the share of the cache used, as a whole percent. For example, 50 of 200 units
        /// gives 25. Convert.ToUInt64 rounds to the nearest integer and resolves ties to even, so
        /// 12.5 gives 12. The result is 0 with no profile, an empty cache or zero used.
        /// </summary>
        private ulong GetCurrentPercentFull()
        {
            ulong percentFull = 0;
            if (null != ProfMan.CurrentProfile)
            {
                double totalCacheSize = Convert.ToDouble(SmartPinClass.GetCacheSize());
                double actualCacheSize = Convert.ToDouble(ProfMan.CurrentProfile.ProfileInfo.ActualSize);
                if (totalCacheSize > 0 && actualCacheSize > 0)
                {
                    double percent = (actualCacheSize / totalCacheSize) * 100;
                    percentFull = Convert.ToUInt64(percent);
                }
            }
            return percentFull;
        }
        #endregion
        #region Acceleratable Areas

        public ObservableCollection<ApplicationItem> UnacceleratedItems { get; private set; }

        /// <summary>
        /// Gets all available apps on the system that may not have been added to a profile yet.
        /// </summary>
        public ApplicationItemList AllUnacceleratedApps { get; private set; }

        /// <summary>
        /// Gets all unaccelerated apps offered by profile managers
        /// </summary>
        public ApplicationItemList UnacceleratedApps { get; private set; }

        /// <summary>
        /// Gets all Custom Fileset apps
        /// </summary>
        public ApplicationItemList CustomFileSets { get; private set; }

        /// <summary>
        /// UnacceleratedApps and CustomFileSets are rebuilt from scratch. UnacceleratedItems is
        /// only added to or removed from, so a bound view sees changes rather than a full reset,
        /// and the Contains checks keep it free of duplicates. Items that no longer appear in
        /// either source list are not removed here.
        /// </summary>
        void UpdateUnacceleratedLists()
        {
            // update Unaccelerated apps 
            UnacceleratedApps.Clear();
            foreach (ApplicationItem item in AllUnacceleratedApps)
            {
                // With no current profile, every discovered app counts as unaccelerated.
                if (ProfMan.CurrentProfile == null || ProfMan.CurrentProfile.Applications.Contains(item) == false)
                {
                    UnacceleratedApps.Add(item);

                    if (!UnacceleratedItems.Contains(item))
                    {
                        UnacceleratedItems.Add(item);
                    }
                }
                else
                {
                    if (UnacceleratedItems.Contains(item))
                    {
                        UnacceleratedItems.Remove(item);
                    }
                }
            }

            // update Custom File Sets
            this.CustomFileSets.Clear();
            foreach (ApplicationItem item in ProfMan.CustomFileSets)
            {
                // The same rule applies to custom file sets: a set is unaccelerated unless the
                // current profile's Applications contains it.
                if (ProfMan.CurrentProfile == null || ! ProfMan.CurrentProfile.Applications.Contains(item))
                {
                    CustomFileSets.Add(item);

                    if (!UnacceleratedItems.Contains(item))
                    {
                        UnacceleratedItems.Add(item);
                    }
                }
                else
                {
                    if (UnacceleratedItems.Contains(item))
                    {
                        UnacceleratedItems.Remove(item);
                    }
                }
            }
        }
        #endregion

        #endregion

        #region Public Methods
        /// <summary>
        /// Switches to a new profile.  The transition must go through the disabled state.
        /// </summary>
        /// <param name="profile">The profile to switch to. If null, just unpin</param>
        public void ChangeProfile(ProfileInfoItem profile)
        {
            // Kept in a field because the completion handler, not this method, enables the
            // profile.
            nextProfile = profile;

            // The current loaded customer sets may not reflect what is actually out there.
            ProfMan.ReloadCustomFileSets();

            // The unpin and disable work runs off the calling thread. Only the completion step
            // touches the lists that the UI observes.
            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = false;
            worker.WorkerSupportsCancellation = false;
            worker.DoWork += new DoWorkEventHandler(DisableCurrentProfile);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnDisableCurrentProfileComplete);
            worker.RunWorkerAsync();
        }

        void DisableCurrentProfile(object sender, DoWorkEventArgs e)
        {
            // With no current profile there is nothing to unpin, and the worker completes at once.
            if (ProfMan.CurrentProfile != null)
            {
                // The profile's handlers go before it is disabled; the completion step hooks the
                // profile that is current then.
                ProfMan.CurrentProfile.ProfileInfo.PropertyChanged -= new PropertyChangedEventHandler(ProfileInfo_PropertyChanged);
                ProfMan.CurrentProfile.Applications.CollectionChanged -= new NotifyCollectionChangedEventHandler(Applications_CollectionChanged);

                // Turn off custom settings & clean cache.
                ProfMan.CurrentProfile.Unpin();

                ProfMan.DisableProfile(ProfMan.CurrentProfile.ProfileInfo);
            }
        }

        /// <summary>
        /// Runs when the background disable finishes. In WPF, BackgroundWorker raises this on the
        /// thread that called RunWorkerAsync, so enabling, pinning and the property notifications
        /// happen there rather than on the worker thread.
        /// </summary>
        void OnDisableCurrentProfileComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // nextProfile was stored by ChangeProfile before the worker started. Enabling only
            // after the disable step succeeds keeps the transition going through the disabled
            // state; when it failed, the profile that is still current is pinned again.
            if (e.Error == null)
            {
                ProfMan.EnableProfile(nextProfile);
            }

            if (ProfMan.CurrentProfile != null)
            {
                // Pinning happens only after the new profile has become current. The handlers are
                // attached to the new profile here because Initialize attached them only to the
                // profile that was current at that time.
                ProfMan.CurrentProfile.Pin();

                // listen for changes on the profile
                ProfMan.CurrentProfile.ProfileInfo.PropertyChanged += new PropertyChangedEventHandler(ProfileInfo_PropertyChanged);
                ProfMan.CurrentProfile.Applications.CollectionChanged += new NotifyCollectionChangedEventHandler(Applications_CollectionChanged);
            }

            UpdateUnacceleratedLists();

            OnPropertyChanged("CurrentPinnedSize");
            OnPropertyChanged("CurrentGraphicPinnedSize");
            OnPropertyChanged("SizeDisplayShort");
            OnPropertyChanged("SizeDisplayLong");
            // No property here has this name. It is raised last, after the lists and sizes are
            // refreshed, so listeners can treat it as the signal that the switch has finished.
            OnPropertyChanged("ChangeProfileComplete");
        }

        /// <summary>
        /// Verifies a given file name; throws an ArgumentException if it is not valid
        /// </summary>
        /// <param name="profileName">new file name</param>
        /// <param name="nameToIgnore">file name to ignore.  Set to null to have no impact</param>
        public void ValidateProfileName(string profileName, string nameToIgnore)
        {
            // The null or empty check comes first, so the IndexOfAny call below never sees null.
            // The order also decides which message is reported when several rules fail.
            if (string.IsNullOrEmpty(profileName))
            {
                throw new ArgumentException(L10N.IAStorUIHelper.UH_9_5_20);
            }

            // Rejects any character that is invalid in a file name, such as a slash or a colon.
            if (profileName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
            {
                throw new ArgumentException(L10N.IAStorUIHelper.UH_9_5_23);
            }

            if (NameExists(profileName, nameToIgnore))
            {
                throw new ArgumentException(L10N.IAStorUIHelper.UH_9_5_21);
            }

            // The reserved names are matched ignoring case, so "profiles" and "CustomSets" are
            // rejected too.
            if (0 == String.Compare(profileName, PROFILES, StringComparison.OrdinalIgnoreCase) ||
                0 == String.Compare(profileName, CUSTOMSETS, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException(L10N.IAStorUIHelper.UH_9_5_22);
            }
        }
        #endregion

        #region Event handlers

        void Applications_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateUnacceleratedLists();
            OnPropertyChanged("CurrentPinnedSize");
            OnPropertyChanged("CurrentGraphicPinnedSize");
            OnPropertyChanged("SizeDisplayShort");
            OnPropertyChanged("SizeDisplayLong");
        }

        /// <summary>
        /// Only ActualSize affects the computed sizes, so other profile property changes are
        /// ignored.
        /// </summary>
        void ProfileInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualSize")
            {
                OnPropertyChanged("CurrentPinnedSize");
                OnPropertyChanged("CurrentGraphicPinnedSize");
                OnPropertyChanged("SizeDisplayShort");
                OnPropertyChanged("SizeDisplayLong");
            }
        }

        void CustomFileSets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // any removed items need to be removed from acceleratable apps
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Removed sets are dropped from UnacceleratedItems first, because
                // UpdateUnacceleratedLists only walks the sets that still exist and would never
                // remove them.
                foreach (ApplicationItem item in e.OldItems)
                {
                    this.UnacceleratedItems.Remove(item);
                }
            }
            UpdateUnacceleratedLists();
        }
        #endregion

        #region Utility methods

        /// <summary>
        /// Consolidated method to validate if an instance name exists
        /// or not
        /// </summary>
        /// <param name="name">name of the collection</param>
        /// <param name="nameToIgnore">file to not worry about</param>
        /// <returns>True: the name is already used</returns>
        public bool NameExists(string name, string nameToIgnore)
        {
            // validate in profiles
            foreach (ProfileInfoItem item in ProfMan.AvailableProfiles)
            {
                // skip the name to ignore
                if (!string.IsNullOrEmpty(nameToIgnore) &&
                    String.Compare(item.Name, nameToIgnore, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    continue;
                }

                if (0 == string.Compare(name, item.Name, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            foreach (String setName in ProfMan.CustomFileSetNames)
            {
                // skip the name to ignore
                if (!string.IsNullOrEmpty(nameToIgnore) &&
                    String.Compare(setName, nameToIgnore, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    continue;
                }
                if (0 == String.Compare(name, setName, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            //validate in custom file sets
            foreach (ApplicationItem item in ProfMan.CustomFileSets)
            {
                // skip the name to ignore
                if (!string.IsNullOrEmpty(nameToIgnore) &&
                    String.Compare(item.Name, nameToIgnore, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    continue;
                }

                if (0 == string.Compare(name, item.Name, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Get all the accelerable app icons in the start menu since may not all be accelerable.
        /// Use IWshRuntimeLibrary to parse shortcut
        /// Add reference to 'Windows Scripting Host Object Model' COM
        /// </summary>
        private void InitAppListItems()
        {
            try
            {
                WshShell shell = new WshShellClass();
                StringCollection shortcuts = new StringCollection();

                // Don't add Installer files to list
                string sysRootInstallerDir = (Environment.GetEnvironmentVariable("SystemRoot") + @"\installer").ToUpperInvariant();
                string sysUserAppInstallerDir = (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Microsoft\Installer").ToUpperInvariant();
                string sysRootDrive = Environment.GetEnvironmentVariable("SystemDrive").ToUpperInvariant();

                // StartMenu in Vista
                string sysPath = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
                // Each location is searched recursively, so shortcuts in subfolders count too.
                AddShortcuts(shortcuts, sysPath);

                // StartMenu in XP
                StringBuilder startupInfo = new StringBuilder(260);
                //shortcuts common to all users (CSIDL_COMMON_STARTMENU)
                if (NativeMethods.SHGetSpecialFolderPath(IntPtr.Zero, startupInfo, 22, false) &&
                    !(String.IsNullOrEmpty(startupInfo.ToString())))
                {
                    AddShortcuts(shortcuts, startupInfo.ToString());
                }

                // Item in Desktop in Vista
                sysPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                AddShortcuts(shortcuts, sysPath);

                // Item in Desktop in XP (CSIDL_COMMON_DESKTOPDIRECTORY)
                startupInfo = new StringBuilder(260);
                if (NativeMethods.SHGetSpecialFolderPath(IntPtr.Zero, startupInfo, 25, false) &&
                    !(String.IsNullOrEmpty(startupInfo.ToString())))
                {
                    AddShortcuts(shortcuts, startupInfo.ToString());
                }

                foreach (string aShortcut in shortcuts)
                {
                    // One shortcut that fails is skipped; the scan goes on with the next.
                    try
                    {
                        IWshRuntimeLibrary.IWshShortcut link = (IWshShortcut)shell.CreateShortcut(aShortcut);

                        if (null == link)
                            continue;

                        // try the target path
                        // other apps that link to an app as a component won't have a direct target path, use advertised info
                        String targetPath = link.TargetPath;
                        if (!string.IsNullOrEmpty(targetPath))
                        {
                            // if matches installed paths continue
                            targetPath = targetPath.ToUpperInvariant();
                            // A target inside an installer folder marks an advertised shortcut. Its
                            // real location comes from the installer data and not from the link.
                            if (targetPath.Contains(sysRootInstallerDir) ||
                                targetPath.Contains(sysUserAppInstallerDir))
                            {
                                // It is advertised/location is unknown -> need Msi to get location
                                try
                                {
                                    Guid productID = new Guid();
                                    string featureId = null;
                                    Guid componentId = new Guid();
                                    uint advertisedInfo = NativeMethods.GetShortcutTarget(aShortcut, out productID, out featureId, out componentId);
                                    // A nonzero result means no usable advertised target, so the
                                    // shortcut is skipped.
                                    if (advertisedInfo != 0) // If it is not application
                                        continue;

                                    // The product and component ids are passed in braced form, as in
                                    // "{...}".
                                    targetPath = NativeMethods.GetComponentPath(productID.ToString("B"), componentId.ToString("B"));
                                    if (string.IsNullOrEmpty(targetPath))
                                    {
                                        continue;
                                    }
                                    targetPath = targetPath.ToUpperInvariant();
                                }
                                catch (FormatException)
                                {
                                    // if this is called during a reboot the product guid would be NULL. Bad guid format exception will be thrown
                                    continue;
                                }
                            }

                            // if app exe is not on the system drive it isn't accelerable
                            if (targetPath.EndsWith(".exe", StringComparison.CurrentCultureIgnoreCase) &&
                                targetPath.StartsWith(sysRootDrive, StringComparison.CurrentCultureIgnoreCase))
                            {
                                // Verify Binary exists.  Verify using a PE parser that it is a valid exe
                                try
                                {
                                    FileInfo fileInfo = new FileInfo(targetPath);
                                    if (!fileInfo.Exists &&
                                        targetPath.Contains(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).ToUpperInvariant()))
                                    {
                                        targetPath = targetPath.Replace(" (X86)", "");
                                    }

                                    fileInfo = new FileInfo(targetPath);
                                    if (fileInfo.Exists)
                                    {
                                        AppProfiler profiler = new AppProfiler(targetPath);
                                        // A target is listed only if the file exists and passes the PE
                                        // check. Otherwise it is silently skipped, as are the path and
                                        // permission errors caught below.
                                        if (profiler.IsValidPE())
                                        {
                                            // Extract Icon from binary & verify PE structure 
                                            Icon appIcon = Icon.ExtractAssociatedIcon(targetPath);
                                            BitmapSource image = ConvertIconToBitmapSource(appIcon);
                                            if (appIcon != null)
                                                appIcon.Dispose();

                                            // use the link name instead of the target name
                                            string appName = Path.GetFileNameWithoutExtension(aShortcut);

                                            // create and add appItem
                                            ApplicationItem appItem = new ApplicationItem(appName, targetPath);
                                            appItem.ApplicationIcon = image;
                                            if (!AllUnacceleratedApps.Contains(appItem))
                                            {
                                                AllUnacceleratedApps.Add(appItem);
                                            }
                                        }
                                    }
                                }
                                catch (ArgumentException) { }
                                catch (System.Security.SecurityException) { }
                                catch (System.IO.PathTooLongException) { }
                                catch (System.NotSupportedException) { }
                            }
                        }
                    }
                    catch (Exception) { }
                }
            }
            catch (ArgumentException) { }
            catch (System.Security.SecurityException) { }
            catch (Exception) { }
        }

        /// <summary>
        /// Adds the shortcuts in the folder and, recursively, in its subfolders; a folder that
        /// can't be read is skipped with its subfolders, and the search goes on.
        /// </summary>
        private static void AddShortcuts(StringCollection list, string folder)
        {
            try
            {
                list.AddRange(Directory.GetFiles(folder, "*.lnk"));
                foreach (string subfolder in Directory.GetDirectories(folder))
                {
                    AddShortcuts(list, subfolder);
                }
            }
            catch (UnauthorizedAccessException) { }
        }

        /// <summary>
        /// Method to convert shortcut icon to ImageSource.
        /// </summary>
        /// <param name="appIcon">shortcut icon</param>
        /// <returns>the imagesource of the icon</returns>
        private static BitmapSource ConvertIconToBitmapSource(Icon appIcon)
        {
            // A missing icon falls back to the generic application icon. Null is returned only
            // when the conversion throws ArgumentException.
            BitmapSource imageSource = null;
            if (appIcon == null)
                appIcon = System.Drawing.SystemIcons.Application;

            try
            {
                System.Drawing.Bitmap iconBitmap = appIcon.ToBitmap();
                if (iconBitmap != null)
                {
                    IntPtr hBitmap = iconBitmap.GetHbitmap();
                    // Converts the icon's bitmap to an ImageSource.
                    Int32Rect imageRect = Int32Rect.Empty;
                    BitmapSizeOptions imageSizeOptions = BitmapSizeOptions.FromWidthAndHeight(iconBitmap.Width, iconBitmap.Height);
                    imageSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, imageRect, imageSizeOptions);
                    // The image source holds its own copy, so the GDI bitmap and the managed one go.
                    DeleteObject(hBitmap);
                    iconBitmap.Dispose();
                }
            }
            catch (ArgumentException)
            {
            }

            return imageSource;
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string value)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(value));
            }
        }
        #endregion
    }

    /// <summary>
    /// Enum to simplify manipulation of the user display. 
    /// </summary>
    public enum PinningSizeDisplay
    {
        /// <summary>
        /// Informs the PinningDataHelper that the CurrentPinnedSize displayed to user is the percentage used
        /// </summary>
        PercentFull = 0,

        /// <summary> 
        /// Informs the PinningDataHelper that the CurrentPinnedSize displayed to user is the percentage free
        /// </summary>
        PercentFree = 1,

        /// <summary>
        /// Informs the PinningDataHelper that the CurrentPinnedSize displayed to user will display capacity
        /// </summary>
        SpaceFree = 2,

        /// <summary> 
        /// Informs the PinningDataHelper that the CurrentPinnedSize displayed to user will display usage
        /// </summary>
        SpaceUsed = 3
    }
}
