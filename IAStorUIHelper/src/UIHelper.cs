/*
 * Builds and maintains a single view-model over the storage system model, so that WPF bindings see
 * arrays, free disks, ATAPI devices, unused ports and NV caches as observable collections. Init
 * creates the shared instance and loads a SystemData, either from a simulation XML file named in
 * the registry or from an ObservableTranslator. GenerateUIItems then wraps the model tables into
 * UI tables and subscribes to the model's property and collection events. The event handlers
 * change the UI collections at once, but they only set dirty flags for the derived "CanCreate"
 * notifications and for sorting; that work runs when the model raises "UpdateComplete", once for a
 * whole batch of changes. ApplyAction sends actions to the service on a BackgroundWorker while a
 * nearly transparent wait window covers the main window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.ComponentModel;
using System.Xml.Serialization;
using IAStorUtil;
using IAStorUtil.StorageAction;
using System.Windows;
using System.IO;
using Microsoft.Win32;
using IAStorUtil.Remoting;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.Security.Principal;
using System.Security;

namespace IAStorUIHelper
{
    /// <summary>
    /// A view-model created through Init (the shared instance) or through Snapshot (a separate
    /// instance). Its capability properties are derived on each read, and PropertyChanged tells
    /// bindings when to read them again.
    /// </summary>
    public class UIHelper : INotifyPropertyChanged
    {
        /// <summary>
        /// Key under HKEY_LOCAL_MACHINE whose "UseXMLFile" value, when it names an existing file,
        /// makes both loading paths read a serialized SystemData instead of asking the service.
        /// </summary>
        private const string UseXMLDataRegKey = @"Software\Intel\Intel Matrix Storage Console";
        /// <summary>
        /// Replaced by every call to Init. It is null until the first call.
        /// </summary>
        private static UIHelper theHelper;

        /// <summary>
        /// Private so that instances come only from Init or Snapshot. It fills no collections;
        /// GenerateUIItems does that after SysData is set. The admin check runs once here, and
        /// AdminUser then returns the cached answer for the life of the instance.
        /// </summary>
        private UIHelper(Dispatcher dispatcherParameter)
        {
            dispatcher = dispatcherParameter;
            adminUser = UIHelper.IsUserAnAdmin();
            Arrays = new ObservableCollection<UIArrayTable>();
            AvailableDisks = new SortedObservableCollection<UIDiskTable>();
            AtapiDevices = new ObservableCollection<UIAtapiDeviceTable>();
            UnusedPorts = new SortedObservableCollection<UIPortTable>();
            Items = new CompositeCollection();
            ArraysWithStatus = new ObservableCollection<UIArrayTable>();
            DisksWithStatus = new ObservableCollection<UIDiskTable>();
            Nvcs = new ObservableCollection<UINvcacheTable>();
        }

        /// <summary>
        /// Returns null until Init has run. After an Init that returned false, it returns an
        /// instance whose SysData is null and whose collections are empty.
        /// </summary>
        public static UIHelper TheHelper
        {
            get
            {
                return UIHelper.theHelper;
            }
        }

        /// <summary>
        /// Passes a null dispatcher, which is the value ObservableTranslator then receives from
        /// LoadSystemData.
        /// </summary>
        public static bool Init()
        {
            return Init(null);
        }

        /// <summary>
        /// The new instance replaces theHelper before loading is attempted. For this reason a
        /// failed load still leaves TheHelper pointing at a helper with null SysData.
        /// GenerateUIItems runs only when data was loaded, because it dereferences SysData.
        /// </summary>
        public static bool Init(Dispatcher dispatcherParameter)
        {
            bool succeeded = false;
            theHelper = new UIHelper(dispatcherParameter);
            theHelper.SysData = theHelper.LoadSystemData();
            if (theHelper.SysData != null)
            {
                theHelper.GenerateUIItems();
                succeeded = true;
            }

            return succeeded;
        }

        /// <summary>
        /// Builds a new, independent helper on every read and never stores it in theHelper. The
        /// data comes from the simulation file, or else from ServiceConnection.DataModel. If both
        /// give null, the snapshot has null SysData and empty collections. GenerateUIItems still
        /// subscribes the snapshot to that model's events.
        /// </summary>
        public static UIHelper Snapshot
        {
            get
            {
                UIHelper helperSnapshot = new UIHelper(null);
                SystemData newData = null;

                if (!LoadSimData(out newData))
                {
                    newData = ServiceConnection.DataModel;
                }

                if (newData != null)
                {
                    helperSnapshot.SysData = newData;
                    helperSnapshot.GenerateUIItems();
                }

                return helperSnapshot;
            }
        }

        /// <summary>
        /// Null when loading failed. Most capability properties below dereference it without a
        /// check.
        /// </summary>
        public SystemData SysData
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds only arrays whose controller exists and reports RaidSupport. The filter is applied
        /// both at build time and when the model adds arrays.
        /// </summary>
        public ObservableCollection<UIArrayTable> Arrays
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds non-ATAPI disks whose ArrayId is 0. It is re-sorted by port name at the next
        /// "UpdateComplete" after any disk change.
        /// </summary>
        public SortedObservableCollection<UIDiskTable> AvailableDisks
        {
            get;
            private set;
        }

        /// <summary>
        /// Filled from disks flagged AtapiDevice. These never get a property handler, so their
        /// later property changes do not reach this helper.
        /// </summary>
        public ObservableCollection<UIAtapiDeviceTable> AtapiDevices
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds ports whose Populated flag is false. Membership follows Populated through
        /// Port_PropertyChanged.
        /// </summary>
        public SortedObservableCollection<UIPortTable> UnusedPorts
        {
            get;
            private set;
        }

        /// <summary>
        /// One wrapper per model NV cache. CanSupportNVCaching inspects only the first element.
        /// </summary>
        public ObservableCollection<UINvcacheTable> Nvcs
        {
            get;
            private set;
        }

        //This a list of collectioncontainers of all the gui elements we want filterd as one,
        //For example: collectioncontainers of arrays and Disks
        public CompositeCollection Items
        {
            get;
            private set;
        }

        //This is a list of arrays reprensenting any array that is marked with a status
        public ObservableCollection<UIArrayTable> ArraysWithStatus
        {
            get;
            private set;
        }

        //This is a list of disks reprensenting any disk that is marked with a status
        public ObservableCollection<UIDiskTable> DisksWithStatus
        {
            get;
            private set;
        }

        /// <summary>
        /// Needs an admin user, and a volume count below the first controller's MaxVolumes, with
        /// one extra slot charged if any available disk is accelerated. Example: MaxVolumes 2, one
        /// existing volume and an accelerated free disk give 1 + 1 &gt;= 2, so the result is false.
        /// Controllers[0] is indexed directly, so at least one controller must exist.
        /// </summary>
        public bool CanCreateVolume
        {
            get
            {
                if (AdminUser)
                {
                    // The break limits this to 0 or 1, however many available disks are
                    // accelerated.
                    int offset = 0;

                    if (AvailableDisks != null)
                    {
                        foreach (UIDiskTable d in AvailableDisks)
                        {
                            if (d.Disk.IsAccelerated)
                            {
                                ++offset;
                                break;
                            }
                        }
                    }

                    if (SysData.Volumes.Count + offset >= SysData.Controllers[0].MaxVolumes) return false;

                    // Any recovery volume on the system blocks creation, before the RAID levels
                    // are even checked.
                    if (DataHelper.RecoveryVolumeOnSystem(SysData)) return false;

                    // Levels marked Unknown are skipped. The first level that DataHelper accepts
                    // ends the search with true.
                    foreach (RaidLevelTable r in SysData.RaidLevels)
                    {
                        if (r.RaidLevel != RaidType.Unknown
                            && DataHelper.CanCreateVolumeOfType(SysData, r))
                        {
                            return true;
                        }
                    }
                    // When no new array can be built, an existing array with room for another
                    // volume still allows creation.
                    foreach (UIArrayTable a in Arrays)
                    {
                        if (a.CanAddVolume)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public bool CanCreateSimpleRecoveryVolume
        {
            get
            {
                return AdminUser && DataHelper.CanSimpleCreateVolumeOfType(SysData, RaidType.Recovery);
            }
        }

        public bool CanCreateSimpleR0Volume
        {
            get
            {
                return AdminUser && DataHelper.CanSimpleCreateVolumeOfType(SysData, RaidType.Raid0);
            }
        }

        public bool CanCreateSimpleR1Volume
        {
            get
            {
                // RAID 1 is offered only while simple recovery creation is not possible, so the
                // two are never both true.
                return AdminUser && !CanCreateSimpleRecoveryVolume && DataHelper.CanSimpleCreateVolumeOfType(SysData, RaidType.Raid1);
            }
        }

        /// <summary>
        /// Has no logic of its own; it returns the CanSupportNVCaching result.
        /// </summary>
        public bool CanAccelerate
        {
            get
            {
                return CanSupportNVCaching;
            }
        }

        public bool CanChangeEmailSettings
        {
            get
            {
                return AdminUser && SysData.EmailNotificationSupport;
            }
        }

        /// <summary>
        /// True only when some controller supports RAID, the model reports NV cache support, no
        /// recovery volume exists, and the first NV cache is in at least one of the listed states.
        /// An empty Nvcs gives false.
        /// </summary>
        public bool CanSupportNVCaching
        {
            get
            {
                if (!this.IsRaidSupported)
                {
                    return false;
                }
                if (this.SysData.NvcacheSupport && !this.SysData.ContainsRecoveryVolume)
                {
                    if (this.Nvcs != null && this.Nvcs.Count > 0)
                    {
                        UINvcacheTable nvcache = this.Nvcs[0];
                        if (nvcache.CanEnableCache || nvcache.CanAccelerateDevice || nvcache.IsAccelerated || nvcache.AcceleratedDeviceMissing || nvcache.CacheMissing || nvcache.IsCacheOn)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Scans every volume of every listed array and stops at the first one in the Initialize
        /// state. Arrays on controllers without RAID support are not in Arrays, so their volumes
        /// are never checked.
        /// </summary>
        public bool IsRunningGeneralMigration
        {
            get
            {
                foreach (UIArrayTable array in Arrays)
                {
                    foreach (UIVolumeTable volume in array.ArrayVolumes)
                    {
                        if (volume.Volume.State == VolumeState.Initialize)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Reads the model each time. SysData_PropertyChanged raises this name whenever the model
        /// reports "Status".
        /// </summary>
        public StorageStatus OverallSystemStatus
        {
            get
            {
                return SysData.Status;
            }
        }

        /// <summary>
        /// True if any controller reports RaidSupport. No controllers gives false.
        /// </summary>
        public bool IsRaidSupported
        {
            get
            {
                foreach (ControllerTable ctrl in this.SysData.Controllers)
                {
                    if (ctrl.RaidSupport)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool AdminUser
        {
            get
            {
                return adminUser;
            }
        }


        /// <summary>
        /// Checks the current Windows identity for the built-in Administrators role. A
        /// SecurityException or ArgumentNullException during the check is treated as "not an admin"
        /// rather than passed on.
        /// </summary>
        private static bool IsUserAnAdmin()
        {
            bool isAdmin = false;
            try
            {
                WindowsIdentity user = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(user);

                if (principal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    isAdmin = true;
                }
            }
            catch (SecurityException)
            {
                
            }
            catch (ArgumentNullException)
            {
                
            }
            return isAdmin;
        }

        /// <summary>
        /// Must run on the UI thread, with Application.Current.MainWindow set, because it builds
        /// and shows a window owned by it. Returns true only when the action that comes back
        /// reports SdiError.NoError. The overlay window is created lazily and reused by every
        /// action started while it is open.
        /// </summary>
        public bool ApplyAction(ref BaseAction action)
        {
            if ( mWindow == null)
            {
                mWindow = new Window();
                mWindow.WindowStyle = System.Windows.WindowStyle.None;
                mWindow.AllowsTransparency = true;
                
                // Owning the overlay keeps it above the main window. ShowDialog also disables
                // input to the application's other windows while it is open.
                mWindow.Owner = Application.Current.MainWindow;
                mWindow.ShowInTaskbar = false;
				// Position and size are copied from the main window once, when the overlay is
				// created. The overlay does not follow later moves or resizes.
				mWindow.Top = Application.Current.MainWindow.Top;
                mWindow.Height = System.Windows.Application.Current.MainWindow.ActualHeight;
                mWindow.Width = System.Windows.Application.Current.MainWindow.ActualWidth;
                mWindow.Left = Application.Current.MainWindow.Left;
                
                mWindow.Cursor = Cursors.Wait;
                // Alpha 25 of 255 makes the overlay about 10% opaque. The main window stays
                // visible, while the wait cursor and the modal state block clicks on it.
                mWindow.OpacityMask = new SolidColorBrush(Color.FromArgb(25, 255, 255, 255));
            }

            // The wait window is shown only by the first action in flight; later actions started
            // while it is up wait for their own worker in a nested dispatcher frame. Each worker
            // sends its own action and hands back its own result.
            bool doShowDialog = (mthreadCount == 0);
            // The completion handler decrements under the same lock, so overlapping actions keep
            // an accurate count of workers still running.
            lock (mThreadLock)
            {
                ++mthreadCount;
            }
            // This frame lets a caller that shows no dialog wait without freezing the UI. The
            // completion events reach this thread only while its dispatcher is pumping messages.
            DispatcherFrame frame = new DispatcherFrame();
            RunWorkerCompletedEventArgs completed = null;
            // Create backgoundworker
            BackgroundWorker worker = new BackgroundWorker();
            // Delegates run in subscription order, so the counting handler runs first and may
            // close the overlay. The anonymous handler after it records the result and releases
            // the frame.
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            // Captures this worker's own event args. Concurrent ApplyAction calls therefore never
            // read each other's results.
            worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
            {
                completed = e;
                frame.Continue = false;
            };
            // The action object is handed to the worker thread. worker_DoWork sends it and puts
            // the returned object in Result.
            worker.RunWorkerAsync(action);  // cause dowork to run in the background
           
            try
            {
                // ShowDialog runs a nested message loop until the overlay is closed, which happens
                // only when the count reaches zero. Example: if a second action starts while the
                // first is running, the first caller's ShowDialog returns only after both workers
                // have completed.
                if (doShowDialog)
                {
                   
                    // Show dialog blocks and doesnt lock the thread.
                    mWindow.ShowDialog();
                }
            }
            catch (InvalidOperationException)
            {
                // The wait window could not be shown; the worker already sends the action, so
                // only its result is awaited below.
            }

            // Skipped when ShowDialog already ran until this worker completed. Otherwise the
            // nested frame pumps messages until the anonymous completion handler sets Continue to
            // false.
            if (completed == null)
            {
                Dispatcher.PushFrame(frame);
            }

            // The ref parameter is replaced with the object the service returned so the caller
            // sees its updated error and data; an exception of the service call is rethrown here.
            action = (BaseAction)completed.Result;
            // Reading completed.Result above is what rethrows a worker exception, so this line
            // runs only after a service call that did not throw.
            return (action.Error == SdiError.NoError);
        }

        /// <summary>
        /// Sends the action on the calling thread, with no overlay and no worker. The call blocks
        /// the caller until the service answers.
        /// </summary>
        public bool ApplyRescanAction(ref BaseAction action)
        {
            return ServiceConnection.ApplyAction(ref action);
        }

        /// <summary>
        /// Static, so one lock guards the counts of every instance, snapshots included, although
        /// each instance keeps its own mthreadCount.
        /// </summary>
        private static object mThreadLock = new object();


        /// <summary>
        /// Runs on the thread that started the worker, the UI thread in ApplyAction. The overlay is
        /// closed only when the last action in flight finishes, which also ends the first caller's
        /// ShowDialog.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            lock (mThreadLock)
            {
                --mthreadCount;
            }

            if (mthreadCount == 0 && mWindow != null)
            {
                mWindow.Close();
                mWindow = null;
            }
            else if (mWindow == null)
            {
                // A nonzero count with no overlay is reset to 0, so the next ApplyAction shows the
                // overlay again.
                mthreadCount = 0;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. ServiceConnection.ApplyAction may replace the object
        /// through its ref parameter, and whichever object it leaves becomes the worker's Result.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            BaseAction action = (BaseAction)e.Argument;
            ServiceConnection.ApplyAction(ref action);
            e.Result = action;
        }

        /// <summary>
        /// Tries the simulation file first and builds an ObservableTranslator only when no file
        /// could be loaded. The translator is kept in mTranslator, which is the only reference this
        /// class holds to it.
        /// </summary>
        private SystemData LoadSystemData()
        {
            SystemData systemData = null;

            if (!LoadSimData(out systemData))
            {
                try
                {
                    mTranslator = new ObservableTranslator(dispatcher);
                    systemData = mTranslator.Data;
                }
                catch (FileNotFoundException)
                {
                    // After this message the method returns null, so Init returns false and skips
                    // GenerateUIItems. Exceptions other than FileNotFoundException are not caught
                    // here.
                    MessageBox.Show("This is a developer only message that must be removed before release." +
                        "\nUnable to get the system data.  Please check to make sure the service is running." +
                        "\nAlso, ensure that you have loaded a simulator snapshot.  They can be found at:" +
                        "\n\\\\fileserver.example\\share\\Snapshots\n");
                }
            }

            return systemData;
        }

        /// <summary>
        /// True only when HKLM holds the key, its "UseXMLFile" value is a non-empty string, and
        /// File.Exists confirms the file. A value of another type becomes null through "as". Any
        /// exception, such as denied registry access, yields false.
        /// </summary>
        private static bool FindSimulationXml(out string simulationPath)
        {
            bool result = false;

            simulationPath = string.Empty;

            try
            {
                // Get registry key for data to use
                RegistryKey mainKey = Registry.LocalMachine;
                using (RegistryKey dataKey = mainKey.OpenSubKey(UIHelper.UseXMLDataRegKey))
                {
                    if (dataKey != null)
                    {
                        // The out parameter may keep a path here even when the method returns
                        // false, for example when the file does not exist.
                        simulationPath = dataKey.GetValue("UseXMLFile") as string;

                        if (!String.IsNullOrEmpty(simulationPath))
                        {
                            // If the registry value exists, check if we have actual file
                            if (File.Exists(simulationPath))
                            {
                                result = true; // we pass two checks, true!
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Deserializes the whole SystemData with XmlSerializer and returns true only after that
        /// succeeds. A missing file, a registry problem or malformed XML leaves data null and
        /// returns false, and callers then fall back to the service.
        /// </summary>
        private static bool LoadSimData(out SystemData data)
        {
            bool result = false;

            data = null;

            try
            {
                string simulationXml;
                if (FindSimulationXml(out simulationXml))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(SystemData));
                    using (StreamReader reader = new StreamReader(simulationXml))
                    {
                        data = (SystemData)serializer.Deserialize(reader);
                    }

                    result = true;
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Requires a non-null SysData and is meant to run once per instance, because every run
        /// adds handlers and containers again. The UI collections are filled first, then composed
        /// into Items, then the status lists are derived, and only then are the model collections
        /// watched.
        /// </summary>
        private void GenerateUIItems()
        {
            // Every SysData notification arrives here, including the "UpdateComplete" that applies
            // the deferred flags.
            SysData.PropertyChanged += new PropertyChangedEventHandler(SysData_PropertyChanged);
           
            foreach (ArrayTable at in SysData.Arrays)
            {
                ControllerTable controller = SysData.GetControllerById(at.ControllerId);
                // GetControllerById may return null for an unknown controller id. Such arrays are
                // left out, as are arrays on controllers without RAID support.
                if (controller != null && controller.RaidSupport)
                {
                    Arrays.Add(new UIArrayTable(at));
                    at.PropertyChanged += new PropertyChangedEventHandler(Array_PropertyChanged);
                }
            }
            foreach (DiskTable dt in SysData.Disks)
            {
                if (dt.AtapiDevice)
                {
                    AtapiDevices.Add(new UIAtapiDeviceTable(dt));
                }
                else
                {
                    // A disk with ArrayId 0 is treated as free and listed. Disks that belong to an
                    // array are shown through their UIArrayTable instead.
                    if (dt.ArrayId == 0)
                    {
                        AvailableDisks.Add(new UIDiskTable(dt));
                    }

                    // Every non-ATAPI disk is watched, including array members. A disk whose
                    // ArrayId later drops to 0 can then move into AvailableDisks.
                    dt.PropertyChanged += new PropertyChangedEventHandler(Disk_PropertyChanged);
                }
            }

            foreach (PortTable pt in SysData.Ports)
            {
                if (!pt.Populated)
                {
                    UnusedPorts.Add(new UIPortTable(pt));
                }

                // Populated and unpopulated ports are both watched, because a change of Populated
                // in either direction moves the port in or out of UnusedPorts.
                pt.PropertyChanged += new PropertyChangedEventHandler(Port_PropertyChanged);
            }

            foreach (VolumeTable vt in SysData.Volumes)
            {
                vt.PropertyChanged += new PropertyChangedEventHandler(Volume_PropertyChanged);
            }

            foreach (NVCacheTable nvt in SysData.Nvcs)
            {
                nvt.PropertyChanged += new PropertyChangedEventHandler(nvc_PropertyChanged);
                // Nvcs is filled but not added to Items, so NV caches never appear in the
                // composite list.
                Nvcs.Add(new UINvcacheTable(nvt));
            }

            // Link the CollectionProviders to the Composite collection as sources
            CollectionContainer arrayContainer = new CollectionContainer();
            arrayContainer.Collection = Arrays;

            // A CompositeCollection lists its containers in the order they were added: arrays,
            // free disks, ATAPI devices, then unused ports.
            Items.Add(arrayContainer);

            CollectionContainer diskContainer = new CollectionContainer();
            diskContainer.Collection = AvailableDisks;
            Items.Add(diskContainer);

            CollectionContainer atapiContainer = new CollectionContainer();
            atapiContainer.Collection = AtapiDevices;
            Items.Add(atapiContainer);


            CollectionContainer portContainer = new CollectionContainer();
            portContainer.Collection = UnusedPorts;
            Items.Add(portContainer);

            // Both status lists start out empty, so the first run only adds entries taken from the
            // collections just built.
            UpdateArraysWithStatusList();
            UpdateDisksWithStatusList();

            // Hook it up to the model.
            SysData.Arrays.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Arrays_CollectionChanged);
            SysData.Ports.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Ports_CollectionChanged);
            SysData.Disks.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Disks_CollectionChanged);
            SysData.Volumes.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Volumes_CollectionChanged);
            SysData.Nvcs.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Nvcs_CollectionChanged);
        }

        /// <summary>
        /// Defers work that depends on many model changes. Other handlers only set
        /// createUpdateRequired, disksChanged and portsChanged. Example: three disks changing
        /// ArrayId during one model update set the flags three times, but bring only one sort and
        /// one set of capability notifications here.
        /// </summary>
        private void SysData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (e.PropertyName == "UpdateComplete")
            {
                if (createUpdateRequired)
                {
                    // CanSupportNVCaching is announced together with the create properties,
                    // although it is not one of them.
                    UpdateCanCreateProperties();
                    createUpdateRequired = false;
                    OnPropertyChanged("CanSupportNVCaching");
                }

                if (disksChanged)
                {
                    SortAvailableDisks();
                    disksChanged = false;
                }

                if (portsChanged)
                {
                    // Each flag is cleared only after its work runs, so changes made before the
                    // next "UpdateComplete" are gathered into one pass.
                    SortUnusedPorts();
                    portsChanged = false;
                }

            }
            else if (e.PropertyName == "Status")
            {
                // Only the array status list is refreshed on a "Status" change. The disk list
                // follows disk "State" changes in Disk_PropertyChanged.
                UpdateArraysWithStatusList();
                OnPropertyChanged("OverallSystemStatus");
            }
        }

        /// <summary>
        /// Raises the four create-related names together. CanCreateSimpleR1Volume depends on the
        /// recovery check, so their values can change together.
        /// </summary>
        private void UpdateCanCreateProperties()
        {
            OnPropertyChanged("CanCreateVolume");
            OnPropertyChanged("CanCreateSimpleR0Volume");
            OnPropertyChanged("CanCreateSimpleR1Volume");
            OnPropertyChanged("CanCreateSimpleRecoveryVolume");
        }

        /// <summary>
        /// Matches by Array.Id, not by reference. An entry is removed if no array in Arrays has the
        /// same Id and a status event; this drops both arrays that lost their status and arrays no
        /// longer listed. Example: ArraysWithStatus {1}, Arrays {1 without status, 2 with status}
        /// results in {2}.
        /// </summary>
        private void UpdateArraysWithStatusList()
        {
            #region Remove arrays from ArraysWithStatus that lost the status icon

            // Removals are collected first, because removing from ArraysWithStatus while a foreach
            // enumerates it would throw InvalidOperationException.
            List<UIArrayTable> arraysToRemove = new List<UIArrayTable>();
            foreach (UIArrayTable a in ArraysWithStatus)
            {
                bool foundMatch = false;
                foreach (UIArrayTable a2 in Arrays)
                {
                    if (a2.Array.Id == a.Array.Id)
                    {
                        if (a2.HasStatusEvent)
                        {
                            foundMatch = true;
                            break;
                        }
                    }
                    
                }

                if (!foundMatch)
                {
                    arraysToRemove.Add(a);
                }
            }

            foreach (UIArrayTable a in arraysToRemove)
            {
                ArraysWithStatus.Remove(a);
            }
            #endregion
            
            // add array to arraysWithStatus that dont exist
            {
                // Additions are collected first too, because the inner loop enumerates
                // ArraysWithStatus. The Id check keeps an array from being listed twice.
                List<UIArrayTable> arrayToAdd = new List<UIArrayTable>();
                foreach (UIArrayTable a in Arrays)
                {
                    bool repeatFound = false;
                    foreach (UIArrayTable a2 in ArraysWithStatus)
                    {
                        if (a2.Array.Id == a.Array.Id)
                        {
                            repeatFound = true;
                            break;
                        }
                    }
                    if (!repeatFound && a.HasStatusEvent)
                    {
                        arrayToAdd.Add(a);
                    }
                }

                foreach (UIArrayTable a in arrayToAdd)
                {
                    ArraysWithStatus.Add(a);
                }
            }
        }

        /// <summary>
        /// Works like UpdateArraysWithStatusList, but only over AvailableDisks. A disk that joins
        /// an array is dropped here, and array member disks are never listed.
        /// </summary>
        private void UpdateDisksWithStatusList()
        {
            #region Remove Disks from DisksWithStatus that lost the status icon

            List<UIDiskTable> disksToRemove = new List<UIDiskTable>();
            foreach (UIDiskTable d in DisksWithStatus)
            {
                bool foundMatch = false;
                foreach (UIDiskTable d2 in AvailableDisks)
                {
                    if (d2.Disk.Id == d.Disk.Id)
                    {
                        if (d2.HasStatusEvent)
                        {
                            foundMatch = true;
                            break;
                        }
                    }

                }

                if (!foundMatch)
                {
                    disksToRemove.Add(d);
                }
            }

            foreach (UIDiskTable d in disksToRemove)
            {
                DisksWithStatus.Remove(d);
            }
            #endregion

            // add disk to disksWithStatus that dont exist
            {
                List<UIDiskTable> diskToAdd = new List<UIDiskTable>();
                foreach (UIDiskTable d in AvailableDisks)
                {
                    bool repeatFound = false;
                    foreach (UIDiskTable d2 in DisksWithStatus)
                    {
                        if (d2.Disk.Id == d.Disk.Id)
                        {
                            repeatFound = true;
                            break;
                        }
                    }
                    if (!repeatFound && d.HasStatusEvent)
                    {
                        diskToAdd.Add(d);
                    }
                }

                foreach (UIDiskTable d in diskToAdd)
                {
                    DisksWithStatus.Add(d);
                }
            }
        }

        /// <summary>
        /// Only a FreeSize change matters here. It marks the create properties for re-evaluation at
        /// the next "UpdateComplete".
        /// </summary>
        private void Array_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (e.PropertyName == "FreeSize")
            {
                createUpdateRequired = true;
            }
        }

        /// <summary>
        /// Toggles the port's membership in UnusedPorts when Populated changes. A port that becomes
        /// populated while listed is removed, and an unlisted port that becomes unpopulated is
        /// added. Ports are matched by Id.
        /// </summary>
        private void Port_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PortTable p = sender as PortTable;

            if (p != null)
            {
                if (e.PropertyName == "Populated")
                {
                    List<UIPortTable> portsToRemove = new List<UIPortTable>();
                    bool found = false;
                    foreach (UIPortTable up in UnusedPorts)
                    {
                        if (up.Port.Id == p.Id)
                        {
                            found = true;

                            if (p.Populated)
                            {
                                portsToRemove.Add(up);
                            }

                            break;
                        }
                    }

                    // The found check keeps a port from being added when it is already listed.
                    if (!found && !p.Populated)
                    {
                        UnusedPorts.Add(new UIPortTable(p));
                    }

                    foreach (UIPortTable up in portsToRemove)
                    {
                        UnusedPorts.Remove(up);
                    }
                }
            }
        }

        /// <summary>
        /// An ArrayId change moves the disk between AvailableDisks and an array. Attribute changes
        /// refresh every array's helpers. A State change also refreshes the disk status list.
        /// Matching uses Disk.Id.
        /// </summary>
        private void Disk_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DiskTable dt = sender as DiskTable;

            if (dt != null)
            {
                if (e.PropertyName == "ArrayId")
                {
                    List<UIDiskTable> disksToRemove = new List<UIDiskTable>();
                    bool found = false;
                    foreach (UIDiskTable ud in AvailableDisks)
                    {
                        if (ud.Disk.Id == dt.Id)
                        {
                            found = true;
                            // A nonzero ArrayId means the disk joined an array, so its free-disk
                            // entry is removed.
                            if (dt.ArrayId != 0)
                            {
                                disksToRemove.Add(ud);
                            }
                            break;
                        }
                    }

                    if (!found && dt.ArrayId == 0)
                    {
                        AvailableDisks.Add(new UIDiskTable(dt));
                    }

                    foreach (UIDiskTable ud in disksToRemove)
                    {
                        AvailableDisks.Remove(ud);
                    }
                    
                    createUpdateRequired = true;
                    disksChanged = true;
                    // Every array refreshes its disks, because PropertyChangedEventArgs carries no
                    // old value and the disk's previous array cannot be picked out.
                    foreach (UIArrayTable array in Arrays)
                    {
                        array.UpdateArrayDisks();
                    }
                }
                else if (e.PropertyName == "State" ||
                        e.PropertyName == "Usage" ||
                        e.PropertyName == "SystemDisk" ||
                        e.PropertyName == "DiskPartitionType" ||
                        e.PropertyName == "HasPartition" ||
                        e.PropertyName == "HasSpaceForMetadata")
                {
                    // These attributes affect what the arrays' helpers offer, so every array is
                    // refreshed and the create properties are marked for re-evaluation.
                    foreach (UIArrayTable array in Arrays)
                    {
                        array.UpdateDiskAndVolumeHelpers();
                    }
                    createUpdateRequired = true;
                }

                // This is a separate check rather than an else branch, so a "State" change
                // refreshes both the array helpers and the disk status list.
                if (e.PropertyName == "State")
                {
                    UpdateDisksWithStatusList();
                }
            }
        }

        /// <summary>
        /// A RAID level change only marks the create properties. A state change also refreshes the
        /// array status list. An ArrayId change refreshes the volumes of every array, because the
        /// old array is unknown.
        /// </summary>
        private void Volume_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RaidLevelId")
            {
                createUpdateRequired = true;
            }
            else if (e.PropertyName == "State")
            {
                UpdateArraysWithStatusList();
                createUpdateRequired = true;
            }
            else if (e.PropertyName == "ArrayId")
            {
                foreach (UIArrayTable array in Arrays)
                {
                    array.UpdateArrayVolumes();
                }
            }
        }

        /// <summary>
        /// Only Add and Remove identify the changed volumes. Other actions leave changedVolumes
        /// null but still mark the create properties and refresh the array status list. Each
        /// changed volume refreshes only the first array whose Id matches its ArrayId.
        /// </summary>
        private void Volumes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            System.Collections.IList changedVolumes = null;
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                changedVolumes = e.OldItems;
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                changedVolumes = e.NewItems;
                foreach (VolumeTable vt in changedVolumes)
                {
                    // New volumes are watched from here on, like those found by GenerateUIItems.
                    vt.PropertyChanged += new PropertyChangedEventHandler(Volume_PropertyChanged);
                }
            }

            if (changedVolumes != null)
            {
                foreach (VolumeTable volume in changedVolumes)
                {
                    foreach (UIArrayTable array in Arrays)
                    {
                        if (array.Array.Id == volume.ArrayId)
                        {
                            array.UpdateArrayVolumes();
                            break;
                        }
                    }
                }
            }

            createUpdateRequired = true;
            UpdateArraysWithStatusList();
        }

        /// <summary>
        /// Removed ports are matched by reference and dropped from UnusedPorts. Added ports are
        /// watched and listed if unpopulated. portsChanged is set for every action, so UnusedPorts
        /// is re-sorted at the next "UpdateComplete".
        /// </summary>
        private void Ports_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                List<UIPortTable> removedPorts = new List<UIPortTable>();
                foreach (PortTable pt in e.OldItems)
                {
                    foreach(UIPortTable up in UnusedPorts)
                    {
                        if(up.Port == pt)
                        {
                            removedPorts.Add(up);
                        }
                    }
                }

                foreach(UIPortTable port in removedPorts)
                {
                    UnusedPorts.Remove(port);
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach(PortTable pt in e.NewItems)
                {
                    pt.PropertyChanged += new PropertyChangedEventHandler(Port_PropertyChanged);

                    if (!pt.Populated)
                    {
                        UnusedPorts.Add(new UIPortTable(pt));
                    }
                }
            }

            portsChanged = true;
        }

        /// <summary>
        /// Mirrors GenerateUIItems for disks entering or leaving the model. Every action ends by
        /// refreshing all arrays' helpers, marking the create properties and sort order, and
        /// updating the disk status list.
        /// </summary>
        private void Disks_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                List<UIDiskTable> removedDisks = new List<UIDiskTable>();
                List<UIDiskTable> atapi = new List<UIDiskTable>();
                foreach (DiskTable d in e.OldItems)
                {
                    if (d.AtapiDevice)
                    {
                        foreach (UIAtapiDeviceTable ud in AtapiDevices)
                        {
                            if (ud.Disk == d)
                            {
                                atapi.Add(ud);
                            }
                        }

                        // ATAPI devices appear only in AtapiDevices, so they skip the free-disk
                        // and array checks.
                        continue;
                    }

                    if (d.ArrayId == 0)
                    {
                        foreach (UIDiskTable ud in AvailableDisks)
                        {
                            if (ud.Disk == d)
                            {
                                removedDisks.Add(ud);
                            }
                        }
                    }
                    else
                    {
                        // A removed array member refreshes only the first array with a matching
                        // Id.
                        foreach (UIArrayTable array in Arrays)
                        {
                            if (d.ArrayId == array.Array.Id)
                            {
                                array.UpdateArrayDisks();
                                break;
                            }
                        }
                    }
                }
                foreach (UIDiskTable d in removedDisks)
                {
                    AvailableDisks.Remove(d);
                }

                foreach (UIAtapiDeviceTable a in atapi)
                {
                    AtapiDevices.Remove(a);
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                // Sent through the shared helper's ApplyAction, even when this instance is a
                // snapshot. That shows the wait overlay and pumps a nested frame inside this
                // handler before the new disks are wrapped. The returned success value is not
                // used.
                BaseAction action = new SystemRefreshPartitionInfo();
                TheHelper.ApplyAction(ref action);

                foreach (DiskTable d in e.NewItems)
                {
                    if (d.AtapiDevice)
                    {
                        // As in GenerateUIItems, ATAPI devices get no property handler.
                        AtapiDevices.Add(new UIAtapiDeviceTable(d));
                        continue;
                    }

                    d.PropertyChanged += new PropertyChangedEventHandler(Disk_PropertyChanged);
                    if (d.ArrayId == 0)
                    {
                        AvailableDisks.Add(new UIDiskTable(d));
                    }
                    else
                    {
                        foreach (UIArrayTable array in Arrays)
                        {
                            if (d.ArrayId == array.Array.Id)
                            {
                                array.UpdateArrayDisks();
                                break;
                            }
                        }
                    }
                }
            }

            // Runs after every action, including ones that are neither Add nor Remove.
            foreach (UIArrayTable array in Arrays)
            {
                array.UpdateDiskAndVolumeHelpers();
            }

            createUpdateRequired = true;
            disksChanged = true;
            UpdateDisksWithStatusList();
        }

        /// <summary>
        /// Removed arrays are matched by reference against the wrappers. Both actions mark the
        /// create properties and refresh the array status list.
        /// </summary>
        private void Arrays_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                List<UIArrayTable> removedArrays = new List<UIArrayTable>();
                foreach (ArrayTable a in e.OldItems)
                {
                    foreach (UIArrayTable ui in Arrays)
                    {
                        if (ui.Array == a)
                        {
                            removedArrays.Add(ui);
                        }
                    }

                }

                foreach (UIArrayTable array in removedArrays)
                {
                    Arrays.Remove(array);
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (ArrayTable at in e.NewItems)
                {
                    // As in GenerateUIItems, arrays on controllers without RAID support, or with
                    // unknown controllers, are left out of the UI list.
                    ControllerTable controller = SysData.GetControllerById(at.ControllerId);
                    if (controller != null && controller.RaidSupport)
                    {
                        at.PropertyChanged += new PropertyChangedEventHandler(Array_PropertyChanged);
                        Arrays.Add(new UIArrayTable(at));
                    }
                }
            }

            createUpdateRequired = true;
            UpdateArraysWithStatusList();
        }

        /// <summary>
        /// Notifies CanSupportNVCaching at once rather than waiting for "UpdateComplete". Removals
        /// match wrappers by reference, and additions are watched and wrapped as in
        /// GenerateUIItems.
        /// </summary>
        private void Nvcs_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                List<UINvcacheTable> removed = new List<UINvcacheTable>();
                foreach (NVCacheTable nvt in e.OldItems)
                {
                    foreach (UINvcacheTable ui in Nvcs)
                    {
                        if (ui.Nvcache == nvt)
                        {
                            removed.Add(ui);
                        }
                    }
                }

                foreach (UINvcacheTable nvcache in removed)
                {
                    Nvcs.Remove(nvcache);
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (NVCacheTable nvt in e.NewItems)
                {
                    nvt.PropertyChanged += new PropertyChangedEventHandler(nvc_PropertyChanged);
                    Nvcs.Add(new UINvcacheTable(nvt));
                }
            }

            OnPropertyChanged("CanSupportNVCaching");
        }

        /// <summary>
        /// Any property change on any NV cache raises the notification, because several cache flags
        /// feed CanSupportNVCaching.
        /// </summary>
        private void nvc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("CanSupportNVCaching");
        }


        /// <summary>
        /// Zero or one item needs no sorting. Otherwise the collection is sorted by port name with
        /// SortPortByPortName.
        /// </summary>
        private void SortUnusedPorts()
        {
            if (UnusedPorts.Count > 1)
            {
                UnusedPorts.Sort(new SortPortByPortName());
            }
        }

        /// <summary>
        /// Free disks are ordered by the name of their port through SortDiskByPortName. Lists of
        /// zero or one disk are left as they are.
        /// </summary>
        private void SortAvailableDisks()
        {
            if (AvailableDisks.Count > 1)
            {
                AvailableDisks.Sort(new SortDiskByPortName());
            }
        }

        /// <summary>
        /// Used only to construct the ObservableTranslator. It is null after Init() without
        /// arguments and in snapshots.
        /// </summary>
        private Dispatcher dispatcher;
        private bool adminUser;

        /// <summary>
        /// The wait overlay. It is created by the first ApplyAction and closed and cleared when
        /// mthreadCount returns to zero.
        /// </summary>
        private Window mWindow;
        /// <summary>
        /// Counts ApplyAction calls whose worker has not yet reported completion.
        /// </summary>
        private int mthreadCount;
        private ObservableTranslator mTranslator;
		
		/// <summary>
		/// Dirty flags set by the model event handlers. Each is read and cleared only in
		/// SysData_PropertyChanged when "UpdateComplete" arrives.
		/// </summary>
		private bool createUpdateRequired;
		private bool portsChanged;
		private bool disksChanged;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanged on the calling thread. The name passed must match a public
		/// property name for bindings to refresh.
		/// </summary>
		protected void OnPropertyChanged(string value)
		{
			if (this.PropertyChanged != null)
			{
                this.PropertyChanged(this, new PropertyChangedEventArgs(value));
			}
		}
    }
}
