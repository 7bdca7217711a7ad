/*
 * Runs as one shared WCF service object that keeps in-memory copies of MYOB data, answers client
 * queries from them, writes cards and sales through MyobCommand, and drives an ACT! database
 * processor. The constructor calls Initialise, which reads configuration, loads licences, trial
 * and user permissions, rebuilds every cache object, optionally refreshes them and starts a
 * one-shot 15-second polling timer. Each poll refreshes the caches when due or forced, then runs
 * auto-link, auto-import and the summary field processor when enabled and at least one licence is
 * unexpired. A static IsRefreshingCache flag makes a refresh started during another one do
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.Timers;
using fennevia.AFM.Myob;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Server
{
    /// <summary>
    /// A single service object serves every client call, so all fields below, including the caches,
    /// licences and schedule times, are shared between concurrent WCF calls and the timer's Elapsed
    /// callbacks.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class AFMService : IAFMService
    {
        // Stuff relating to critical events
        private MappingDictionary MappingDictionary { get; set; }
        /// <summary>
        /// Created with AutoReset off; each poll stops it on entry and restarts it in its finally
        /// block. The next poll therefore begins 15 seconds after the previous one ends, and polls
        /// never run on top of each other.
        /// </summary>
        private Timer PollingTimer;
        private ActProcessor ActProcessor { get; set; }
        /// <summary>
        /// Set by ForceProcessorStart and cleared only inside the summary-field branch of a poll.
        /// That branch runs only when the processor is enabled and a licence is unexpired, so
        /// otherwise the flag stays set until it does.
        /// </summary>
        private bool ForceActProcessorStart;
        /// <summary>
        /// Set by ForceAutoLink. The next poll then refreshes the caches at once, runs auto-link
        /// but not auto-import unless that was forced too, and clears this flag in a finally block
        /// whether or not linking was enabled or succeeded.
        /// </summary>
        private bool ForceAutoLinkStart;
        /// <summary>
        /// Set by ForceAutoImport and handled the same way as ForceAutoLinkStart, but for the
        /// import step; either flag alone makes the poll count as forced.
        /// </summary>
        private bool ForceAutoImportStart;
        /// <summary>
        /// Static flag that RefreshEntireCache, RefreshCardsCache and RefreshItemsCache check and
        /// set. While it is true those methods return without doing anything, and the polling timer
        /// skips its whole tick.
        /// </summary>
        private static bool IsRefreshingCache;
        /// <summary>
        /// True only when the configured driver string equals the 2011 name exactly, with case
        /// counting; every cache object is constructed with this value.
        /// </summary>
        private bool Is2011Connection { get; set; }
        
        // Registration stuff
        private AFMRegistrations Registrations { get; set; }
        /// <summary>
        /// Null when no trial is configured. Login and CheckRegistration fall back to it only for
        /// users who have no licence assigned to them.
        /// </summary>
        private AFMRegistration TrialActivation { get; set; }
        /// <summary>
        /// Per-user permissions loaded from configuration XML; Login asks it for the user by ACT!
        /// username and requires HasBasic before letting anyone in.
        /// </summary>
        private AFMUsers UserManager { get; set; }
        
        // Used as a form of persistent caching
        internal CustomerCardsCache CustomerCards { get; set; }
        /// <summary>
        /// The internal caches can be reached by other types in this assembly, such as
        /// ActProcessor, which receives this service object; the private ones are used only here.
        /// Every cache is replaced by a new object each time Initialise runs.
        /// </summary>
        internal SupplierCardsCache SupplierCards { get; set; }
        internal SalesCache Sales { get; set; }
        /// <summary>
        /// Passed into the sales cache when job details are requested, and searched directly by
        /// FindItemDescription.
        /// </summary>
        private SaleLinesCache SaleLines { get; set; }
        private PurchasesCache Purchases { get; set; }
        private PurchaseLinesCache PurchaseLines { get; set; }
        internal EmployeesCache Employees { get; set; }
        /// <summary>
        /// Besides its own queries, the items cache is handed to the sale-line and purchase-line
        /// caches when the item charts are built.
        /// </summary>
        private ItemsCache Items { get; set; }
        /// <summary>
        /// Handed to the items cache on every item query, so item results can draw on location
        /// data.
        /// </summary>
        private ItemLocationsCache ItemLocations { get; set; }
        private TaxCodesCache TaxCodes { get; set; }
        private CostCentresCache CostCentres { get; set; }
        private ShippingMethodsCache ShippingMethods { get; set; }
        private ReferralSourcesCache ReferralSources { get; set; }
        private PaymentMethodsCache PaymentMethods { get; set; }
        private JobsCache Jobs { get; set; }
        private ActivitiesCache Activities { get; set; }
        private AccountsCache Accounts { get; set; }
        private LocationsCache Locations { get; set; }
        private CustomListsCache CustomLists { get; set; }

        // Status / version
        private string ServerVersion { get; set; }
        /// <summary>
        /// Next daily run of the summary-field processor. It is null until the first poll computes
        /// it from the configured time, and every Initialise resets it to null so a changed run
        /// time takes effect.
        /// </summary>
        private DateTime? ProcessorNextRunTime { get; set; }
        /// <summary>
        /// Next scheduled cache refresh. Initialise sets it only when it has no value, so a
        /// configuration reload keeps the existing schedule. Each scheduled refresh adds
        /// RefreshInterval minutes to this value, not to the current time.
        /// </summary>
        private DateTime? RefreshNextRunTime { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public AFMService()
        {
            // Any failure while setting up the timer or inside Initialise is logged and then
            // rethrown wrapped, so construction fails instead of leaving a partly set up service
            // object.
            try
            {
                this.ProcessorNextRunTime = null;

                // Create and setup the timer
                this.PollingTimer = new Timer();
                this.PollingTimer.AutoReset = false;
                this.PollingTimer.Enabled = false;
                // System.Timers.Timer raises Elapsed on a thread-pool thread, so
                // PollingTimer_Elapsed runs alongside incoming service calls and touches the same
                // fields they do.
                this.PollingTimer.Elapsed += new ElapsedEventHandler(this.PollingTimer_Elapsed);

                // Setup some variables
                AFMService.IsRefreshingCache = false;

                // Initialise using the config file settings
                this.Initialise(true);
            }
            catch(Exception ex)
            {
                // Log to event viewer and re-throw
                ServerLogging.LogEvent("Failed to start the AFMService", ex);
                throw new Exception("Failed to start the AFMService", ex);
            }
        }


        /// <summary>
        /// Initialises the service using the configuration settings
        /// </summary>
        private void Initialise(bool refreshCache)
        {
            // Only enable tracing if required
            ServerLogging.LogTraceMessages = ConfigHelper.LogTraceMessages;

            // Stopped first so no poll runs while the caches and the processor are being replaced;
            // the timer is started again near the end of this method.
            this.PollingTimer.Stop();

            // display the start up message
            StringBuilder sb = new StringBuilder();
            // The four-part assembly version becomes ServerVersion, which Login compares with the
            // AFM version stored on each licence and writes back when they differ.
            Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            this.ServerVersion = String.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision);
            sb.AppendLine("-- AFM Service started ----------------------------");
            sb.AppendLine(String.Format("Server name:        {0}", ConfigHelper.ServerName));
            sb.AppendLine(String.Format("Port number:        {0}", ConfigHelper.ServerPort));
            sb.AppendLine(String.Format("Version:            {0}", this.ServerVersion));
            sb.AppendLine(String.Format("Log trace messages: {0}", ServerLogging.LogTraceMessages ? "Yes" : "No"));
            sb.AppendLine();

            // Note: the constructor may have already called this method which created the variable, but a config change may have occured
            this.Is2011Connection = ConfigHelper.MyobDriver == "MYOB_AccountRight_2011";

            // Config summary
            sb.AppendLine("-- MYOB Configuration ------------------------------");
            sb.AppendLine(String.Format("Driver:             {0}", ConfigHelper.MyobDriver));
            sb.AppendLine(String.Format("2011 Connection:    {0}", this.Is2011Connection ? "Yes" : "No"));
            sb.AppendLine(String.Format("Executable path:    {0}", ConfigHelper.MyobExecutablePath));
            sb.AppendLine(String.Format("Datafile path (w):  {0}", ConfigHelper.MyobWriteDatafilePath));
            sb.AppendLine(String.Format("Datafile path (r):  {0}", ConfigHelper.MyobReadDatafilePath));
            sb.AppendLine(String.Format("MYOB username:      {0}", ConfigHelper.MyobUsername));
            // The startup log records only whether a MYOB or ACT! password is set, as Yes or No,
            // not the password itself.
            sb.AppendLine(String.Format("MYOB password set:  {0}", ConfigHelper.IsMyobPasswordSet ? "Yes" : "No"));
            sb.AppendLine(String.Format("Cache refresh:      {0} minutes", ConfigHelper.RefreshInterval));
            sb.AppendLine();

            sb.AppendLine("-- ACT! Database Processor Configuration -----------");
            sb.AppendLine(String.Format("Summary fields:     {0}", ConfigHelper.IsActProcessorEnabled ? "On" : "Off"));
            sb.AppendLine(String.Format("Auto import:        {0}", ConfigHelper.IsAutoImportEnabled ? "On" : "Off"));
            if (ConfigHelper.IsAutoImportEnabled)
            {
                // Mode 1 adds linking of existing companies and mode 2 also creates companies; any
                // other value, including 0, is reported as contacts only. The auto-link block
                // below uses the same mapping, matching the >= 1 and >= 2 checks in
                // PollingTimer_Elapsed.
                String importMode = "Contacts only";
                if (ConfigHelper.AutoImportMode == 1)
                    importMode = "Contacts and link existing companies";
                else if (ConfigHelper.AutoImportMode == 2)
                    importMode = "Contacts, link existing companies and create new companies if required";
                sb.AppendLine(String.Format("Auto import mode:   {0}", importMode));
            }
            sb.AppendLine(String.Format("Auto link:          {0}", ConfigHelper.IsAutoLinkEnabled ? "On" : "Off"));
            if (ConfigHelper.IsAutoLinkEnabled)
            {
                String linkMode = "Contacts only";
                if (ConfigHelper.AutoLinkMode == 1)
                    linkMode = "Contacts and link existing companies";
                else if (ConfigHelper.AutoLinkMode == 2)
                    linkMode = "Contacts, link existing companies and create new companies if required";
                sb.AppendLine(String.Format("Auto link mode:     {0}", linkMode));
            }
            // The ACT! connection details and run time are logged only when at least one of the
            // three ACT! features is switched on.
            if (ConfigHelper.IsActProcessorEnabled || ConfigHelper.IsAutoLinkEnabled || ConfigHelper.IsAutoImportEnabled)
            {
                sb.AppendLine(String.Format("ACT! PAD file:      {0}", ConfigHelper.ActDatabasePADFile));
                sb.AppendLine(String.Format("ACT! Username:      {0}", ConfigHelper.ActDatabaseUsername));
                sb.AppendLine(String.Format("ACT! password set:  {0}", ConfigHelper.IsActDatabasePasswordSet ? "Yes" : "No"));
                // In cache-interval mode the summary processor runs after each scheduled cache
                // refresh; otherwise it runs once a day at the configured hour and minute.
                if (ConfigHelper.IsActProcessorUsingCacheInterval)
                    sb.AppendLine(String.Format("Run time:           Every cache refresh interval ({0} minutes)", ConfigHelper.RefreshInterval));
                else
                    sb.AppendLine(String.Format("Run time:           Every day at {0}", ConfigHelper.ActProcessorRunTime.ToString("HH:mm")));
            }
            sb.AppendLine();

            // User registrations
            sb.AppendLine("-- User Licenses ----------------------------------");
            Boolean hasChanged = false;
            // LoadFromXML reports through hasChanged whether it altered the stored registrations
            // while loading; if it did, the new XML is written back to configuration straight away
            // so the change survives a restart.
            this.Registrations = AFMRegistrations.LoadFromXML(ConfigHelper.Registrations, out hasChanged);
            if (hasChanged)
                ConfigHelper.Registrations = this.Registrations.GetXML();
            if (this.Registrations.Any())
            {
                sb.AppendLine("Unlock code             Expiry Date  Assigned ACT! username");
                foreach (AFMRegistration reg in this.Registrations)
                    sb.AppendLine(String.Format("{0}  {1}  {2}", reg.UnlockCode, reg.ExpiryDate.ToString("yyyy-MMM-dd"), reg.AssignedACTUsername));
            }
            else
            {
                sb.AppendLine("No user licenses have been found");
            }

            sb.AppendLine();
            sb.AppendLine("-- Trial Activation -------------------------------");
            // A null result means no trial is configured; otherwise HasExpired chooses between the
            // expired and the days-remaining message.
            this.TrialActivation = AFMRegistration.LoadTrialFromXML(ConfigHelper.TrialLicense);
            if (this.TrialActivation != null)
            {
                if (this.TrialActivation.HasExpired)
                    sb.AppendLine(String.Format("Expired on the {0}", this.TrialActivation.ExpiryDate.ToString("yyyy-MMM-dd")));
                else
                    sb.AppendLine(String.Format("Expires {0} - in {1} day(s)", this.TrialActivation.ExpiryDate.ToString("yyyy-MMM-dd"), this.TrialActivation.DaysToExpiryDate));
            }
            else
            {
                sb.AppendLine("No trial activation has been found");
            }

            sb.AppendLine();
            sb.AppendLine("-- User Permissions -------------------------------");
            this.UserManager = AFMUsers.LoadFromXML(ConfigHelper.AFMUsers);
            // Only counts above one are reported, and the figure shown is Users.Count - 1.
            // Example: three user entries give the line "2 user(s) have been given specific
            // permissions"; one entry gives the no-permissions line.
            if (this.UserManager != null && this.UserManager.Users != null && this.UserManager.Users.Count > 1)
                sb.AppendLine(String.Format("{0} user(s) have been given specific permissions", this.UserManager.Users.Count - 1));
            else
                sb.AppendLine("No specified user permissions have been configured");

            // The whole summary built above goes out as a single event log entry.
            ServerLogging.LogEvent(sb.ToString());

            // Create mapping stuff
            MappingManager mappingManager = new MappingManager();
            // Load fills the manager's MappingDictionary, which is kept as the service's shared
            // dictionary; UpdateMappingDictionary later saves changes back through a fresh
            // MappingManager.
            mappingManager.Load();
            this.MappingDictionary = mappingManager.MappingDictionary;

            // Create cache objects
            this.CustomerCards = new CustomerCardsCache(this.Is2011Connection);
            // All nineteen cache objects are built with the same Is2011Connection value, replacing
            // whatever objects a previous Initialise created.
            this.SupplierCards = new SupplierCardsCache(this.Is2011Connection);
            this.Sales = new SalesCache(this.Is2011Connection);
            this.SaleLines = new SaleLinesCache(this.Is2011Connection);
            this.Purchases = new PurchasesCache(this.Is2011Connection);
            this.PurchaseLines = new PurchaseLinesCache(this.Is2011Connection);
            this.Employees = new EmployeesCache(this.Is2011Connection);
            this.Items = new ItemsCache(this.Is2011Connection);
            this.ItemLocations = new ItemLocationsCache(this.Is2011Connection);
            this.TaxCodes = new TaxCodesCache(this.Is2011Connection);
            this.CostCentres = new CostCentresCache(this.Is2011Connection);
            this.ShippingMethods = new ShippingMethodsCache(this.Is2011Connection);
            this.ReferralSources = new ReferralSourcesCache(this.Is2011Connection);
            this.PaymentMethods = new PaymentMethodsCache(this.Is2011Connection);
            this.Jobs = new JobsCache(this.Is2011Connection);
            this.Activities = new ActivitiesCache(this.Is2011Connection);
            this.Accounts = new AccountsCache(this.Is2011Connection);
            this.Locations = new LocationsCache(this.Is2011Connection);
            this.CustomLists = new CustomListsCache(this.Is2011Connection);

            // Refresh the cache
            try
            {
                // The constructor passes true and refreshes here; ReloadConfiguration passes false
                // and refreshes on a separate thread instead. A refresh failure is only logged, so
                // the processor and timer below are still set up.
                if (refreshCache)
                    this.RefreshEntireCache();
            }
            catch (Exception cacheRefreshEx)
            {
                ServerLogging.LogEvent("Failed to refresh the MYOB cache. Check the configuration using the Server Administrator.", cacheRefreshEx);
            }

            // Start the act processor
            this.ActProcessor = new ActProcessor(this);
            // The processor is always created and initialised with the configured settings, but
            // only validated when one of the three ACT! features uses it. A validation failure is
            // logged and the service carries on without syncing.
            this.ActProcessor.Initialise(ConfigHelper.ActDatabasePADFile, ConfigHelper.ActDatabaseUsername,  ConfigHelper.ActDatabasePassword, ConfigHelper.ActProcessorConfig);
            if (ConfigHelper.IsActProcessorEnabled || ConfigHelper.IsAutoLinkEnabled || ConfigHelper.IsAutoImportEnabled)
            {
                try
                {
                    this.ActProcessor.Validate();
                }
                catch (Exception ex)
                {
                    ServerLogging.LogEvent("Failed to create the Contact Field Sync Processor - no syncing will occur. Check the configuration using the Server Administrator.", ex);
                }
            }

            // Reset the next run time
            this.ProcessorNextRunTime = null;
            // Only the first Initialise sets this, scheduling the first polled refresh about 10
            // seconds after start-up; a later reload keeps the schedule already running.
            if (!this.RefreshNextRunTime.HasValue)
                this.RefreshNextRunTime = DateTime.Now.Add(TimeSpan.FromSeconds(10));

            // Start the timer
            this.PollingTimer.Interval = TimeSpan.FromSeconds(15).TotalMilliseconds;
            // Started only after the caches and the processor exist, so the first poll sees fully
            // built objects.
            this.PollingTimer.Start();

            // Read the first page of active items from the cache
            int totalCount = 0;
            int allItemsCount = 0;
            // Requests items 0 to 499 of the active items with no search text from the cache
            // objects built above.
            this.GetMyobCacheItems(true, null, 0, 500, out totalCount, out allItemsCount);
        }

        private MyobConnection GetNewReadOnlyConnection()
        {
            // Read-only connection that identifies cards by card ID; every cache refresh and cache
            // update in this class opens its connections through this method.
            return new MyobConnection(MyobIdentifyMode.IdentifyByCardID, MyobAccessType.ReadOnly);
        }

        private MyobConnection GetNewReadWriteConnection(MyobIdentifyMode identificationMode)
        {
            return new MyobConnection(identificationMode, MyobAccessType.ReadWrite);
        }

        /// <summary>
        /// Handles checking for new events when the timer has elapsed
        /// </summary>
        private void PollingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Stopping first keeps a slow poll from overlapping the next one. The finally
                // block always restarts the timer with a 15-second interval, including after the
                // early return below.
                this.PollingTimer.Stop();

                // While any cache refresh is running this tick does nothing at all, so both
                // scheduled and forced work waits for a later tick; the force flags stay set in
                // the meantime.
                if (AFMService.IsRefreshingCache)
                {
                    ServerLogging.LogTraceEvent("ActProcessor: A cache refresh is currently in progress. Will poll again in 15 seconds.");
                    return;
                }

                // Only do anything if there is at least one registration that hasn't been expired
                Boolean anyRegsNotExpired = this.Registrations.AnyNotExpired();
                
                // Check for refresh times and cache refresh
                DateTime runTime = DateTime.Now;
                // Set only when a scheduled, unforced refresh ran on this tick; in cache-interval
                // mode that is what starts the summary processor further down.
                Boolean isCacheRefreshComplete = false;
                // Comparing with a null RefreshNextRunTime gives false, so then only the force
                // flags could open this block. Example: due at 10:00, a tick at 10:00:07 enters; a
                // tick at 09:59:52 enters only if a force flag is set.
                if (runTime >= this.RefreshNextRunTime || this.ForceAutoLinkStart || this.ForceAutoImportStart)
                {
                    // A forced tick runs only the forced step or steps and leaves the refresh
                    // schedule alone; an unforced tick runs both steps, each subject to its own
                    // configuration switch.
                    Boolean isForced = (this.ForceAutoImportStart || this.ForceAutoLinkStart);

                    // A refresh failure is logged, and linking and importing still run against
                    // whatever the caches already hold.
                    try { this.RefreshEntireCache(); }
                    catch (Exception ex) { ServerLogging.LogEvent("AutoRefresh: Failed to refresh the MYOB cache", ex); }

                    try
                    {
                        if (isForced && this.ForceAutoLinkStart)
                            ServerLogging.LogTraceEvent("AutoLink: Start was forced from Server Admin");
                        // Runs on a scheduled tick, or on a forced tick only when auto-link was
                        // forced. Example: only ForceAutoImportStart set gives isForced true and
                        // ForceAutoLinkStart false, so linking is skipped.
                        if (!isForced || (isForced && this.ForceAutoLinkStart))
                        {
                            if (anyRegsNotExpired && ConfigHelper.IsAutoLinkEnabled)
                            {
                                // Mode 1 or higher links existing companies and mode 2 or higher
                                // also adds new ones; mode 0 leaves both off.
                                ActProcessorConfiguration autoLinkConfig = new ActProcessorConfiguration
                                {
                                    AutoLinkCompanies = ConfigHelper.AutoLinkMode >= 1,
                                    AutoLinkAddCompanies = ConfigHelper.AutoLinkMode >= 2
                                };
                                this.ActProcessor.LinkMatchingCards(autoLinkConfig);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ServerLogging.LogEvent("AutoLink: Failed to link matching cards", ex);
                    }
                    finally
                    {
                        // Cleared in finally so that a failed, disabled or unlicensed link does
                        // not force another refresh on every following tick.
                        this.ForceAutoLinkStart = false;
                    }

                    try
                    {
                        if (isForced && this.ForceAutoImportStart)
                            ServerLogging.LogTraceEvent("AutoImport: Start was forced from Server Admin");
                        if (!isForced || (isForced && this.ForceAutoImportStart))
                        {
                            if (anyRegsNotExpired && ConfigHelper.IsAutoImportEnabled)
                            {
                                // The import mode thresholds match the link ones; the two field
                                // names, their values and the ID status setting come straight from
                                // configuration.
                                ActProcessorConfiguration autoImportConfig = new ActProcessorConfiguration
                                {
                                    AutoImportLinkCompanies = ConfigHelper.AutoImportMode >= 1,
                                    AutoImportAddCompanies = ConfigHelper.AutoImportMode >= 2,
                                    AutoImportField1Name = ConfigHelper.AutoImportField1Name, 
                                    AutoImportField2Name = ConfigHelper.AutoImportField2Name, 
                                    AutoImportField1Value = ConfigHelper.AutoImportField1Value, 
                                    AutoImportField2Value = ConfigHelper.AutoImportField2Value,
                                    AutoImportSetIDStatus = ConfigHelper.AutoImportSetIDStatus
                                };
                                this.ActProcessor.ImportNewCards(autoImportConfig);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ServerLogging.LogEvent("AutoImport: Failed to import new cards", ex);
                    }
                    finally
                    {
                        this.ForceAutoImportStart = false;
                    }

                    // Only scheduled runs advance the schedule, by RefreshInterval minutes from
                    // the previous due time. Example: due 10:00 with 60 minutes gives 11:00 even
                    // if this tick ran at 10:00:12; if the due time has fallen more than one
                    // interval behind, the next tick is due again at once.
                    if (!isForced)
                    {
                        this.RefreshNextRunTime = this.RefreshNextRunTime.Value.Add(TimeSpan.FromMinutes(ConfigHelper.RefreshInterval));
                        isCacheRefreshComplete = true;
                    }
                }

                // The decisions below use runTime, captured before the cache refresh, rather than
                // the time after it.
                if (anyRegsNotExpired && ConfigHelper.IsActProcessorEnabled)  // Only updater if enabled and there is at least one registration that hasn't expired
                {
                    Boolean startNow = false;
                    // A forced start takes priority and leaves ProcessorNextRunTime as it is, so
                    // the daily run still happens at its usual time as well.
                    if (this.ForceActProcessorStart)
                    {
                        this.ForceActProcessorStart = false;
                        if (this.ProcessorNextRunTime.HasValue)
                            ServerLogging.LogEvent(String.Format("ActSummaryInfo: Forced to start now. Next normal run time: {0:yyyy-MMM-dd HH:mm:ss}.", this.ProcessorNextRunTime.Value));
                        else
                            ServerLogging.LogEvent("ActSummaryInfo: Forced to start now.");
                        startNow = true;
                    }
                    else if (ConfigHelper.IsActProcessorUsingCacheInterval && isCacheRefreshComplete)                            
                    {
                        // First check if it should be forced to start because the cache refresh has completed
                        startNow = true;
                    }
                    else
                    {
                        // Set/increment the run time if required
                        if (!this.ProcessorNextRunTime.HasValue)
                        {
                            // Today's date with the configured hour and minute and zero seconds.
                            // Example: a start at 14:00 with a 09:00 setting gives today 09:00,
                            // which has already passed, so the processor runs on this tick and the
                            // next run moves to tomorrow 09:00.
                            DateTime cfg = ConfigHelper.ActProcessorRunTime;
                            this.ProcessorNextRunTime = new DateTime(runTime.Year, runTime.Month, runTime.Day, cfg.Hour, cfg.Minute, 0);
                            ServerLogging.LogTraceEvent(String.Format("ActSummaryInfo: Has not yet run. Next run time: {0:yyyy-MMM-dd HH:mm:ss}.", this.ProcessorNextRunTime.Value));
                        }

                        // Now check for the next run time
                        if (this.ProcessorNextRunTime.HasValue && runTime >= this.ProcessorNextRunTime.Value)
                        {
                            if (this.ProcessorNextRunTime.HasValue && runTime >= this.ProcessorNextRunTime.Value)
                                this.ProcessorNextRunTime = this.ProcessorNextRunTime.Value.AddDays(1);
                            startNow = true;
                        }
                    }

                    // Start runs on this timer thread, and the timer is not restarted until it
                    // returns, so no other poll begins while it is working.
                    if (startNow)
                    {
                        ServerLogging.LogTraceEvent("ActSummaryInfo: Starting now");
                        try
                        {
                            // Run the processor
                            this.ActProcessor.Start();
                            // In cache-interval mode the next run coincides with the next
                            // scheduled cache refresh, so RefreshNextRunTime is the time logged.
                            if (ConfigHelper.IsActProcessorUsingCacheInterval)
                                ServerLogging.LogTraceEvent(String.Format("ActSummaryInfo: Completed. Next run time: {0:yyyy-MMM-dd HH:mm:ss}.", this.RefreshNextRunTime.Value));
                            else if (this.ProcessorNextRunTime.HasValue)
                                ServerLogging.LogTraceEvent(String.Format("ActSummaryInfo: Completed. Next run time: {0:yyyy-MMM-dd HH:mm:ss}.", this.ProcessorNextRunTime.Value));
                            else
                                ServerLogging.LogTraceEvent("ActSummaryInfo: Completed.");
                        }
                        catch (Exception ex)
                        {
                            // A processor failure is only logged with the next due time; the due
                            // time had already been moved on before Start, so the schedule is
                            // unaffected.
                            if (ConfigHelper.IsActProcessorUsingCacheInterval)
                                ServerLogging.LogEvent(String.Format("ActSummaryInfo: Failed to perform the field sync. Next run time: {0:yyyy-MMM-dd HH:mm:ss}.", this.RefreshNextRunTime.Value), ex);
                            else if (this.ProcessorNextRunTime.HasValue)
                                ServerLogging.LogEvent(String.Format("ActSummaryInfo: Failed to perform the field sync. Next run time: {0:yyyy-MMM-dd HH:mm:ss}.", this.ProcessorNextRunTime.Value), ex);
                            else
                                ServerLogging.LogEvent("ActSummaryInfo: Failed to perform the field sync.", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Anything else is logged here rather than rethrown; the finally block below is
                // what keeps the polling loop alive after any failure.
                ServerLogging.LogEvent("PollingTimer: An error occurred during the polling timer check", ex);
            }
            finally
            {
                this.PollingTimer.Interval = TimeSpan.FromSeconds(15).TotalMilliseconds;
                this.PollingTimer.Start();                    
            }
        }

        #region Management functions

        /// <summary>
        /// Simple ping function to confirm the service is reachable
        /// </summary>
        /// <returns>True</returns>
        public bool Ping()
        {
            // Touches no state, so it succeeds even when the caches or the ACT! processor are
            // unusable.
            return true;
        }

        /// <summary>
        /// Reloads the configuration and refreshes the MYOB cache and MYOB id's in the worker thread
        /// </summary>
        public void ReloadConfiguration()
        {
            // Start the client
            this.Initialise(false);

            // Start a new thread and run the refresh MYOB id's function which will take some time to run in the background
            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.ThreadRefreshEntireCache));
            // Initialise(false) has already rebuilt the cache objects and restarted the timer; the
            // full refresh then runs on its own thread so this call returns at once. If a poll has
            // already begun a refresh, this thread's call finds IsRefreshingCache set and does
            // nothing.
            thread.Start();
        }

        /// <summary>
        /// Refresh the entire MYOB cache in a thread which could take a while
        /// </summary>
        private void ThreadRefreshEntireCache(object data)
        {
            try
            {
                // Exceptions must be caught here because nothing waits on this thread, and an
                // unhandled exception on it would end the process.
                this.RefreshEntireCache();
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to refresh the entire cache in a worker thread", ex);
            }
        }

        /// <summary>
        /// Tests the connection to MYOB using the current config settings
        /// </summary>
        /// <returns>True if connected successfully else throws an exception</returns>
        public bool TestConnection()
        {
            try
            {
                MyobConnection cnnMyob = new MyobConnection(MyobIdentifyMode.IdentifyByCardID, MyobAccessType.ReadOnly);
                cnnMyob.TestConnection();
                return true;
            }
            catch (UserException ex)
            {
                ServerLogging.LogEvent("Failed to test the connection to MYOB", ex);
                // UserException messages are shown to the client, so they are returned as an
                // AFMFault the WCF client can catch; any other exception is logged and rethrown as
                // it is.
                throw new FaultException<AFMFault>(new AFMFault(ex.Message, true));
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to test the connection to MYOB", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Tests the connection to MYOB using the custom settings provided
        /// </summary>
        /// <param name="datafilePath"></param>
        /// <param name="executablePath"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns>True if connected successfully else throws an exception</returns>
        public bool TestCustomConnection(string driver, string datafilePath, string executablePath, string username, string password)
        {
            try
            {
                MyobConnection cnnMyob = new MyobConnection(MyobIdentifyMode.IdentifyByCardID, MyobAccessType.ReadOnly);
                // The driver, paths and credentials given replace the connection's settings before
                // testing, and the single datafile path is used for both reading and writing.
                cnnMyob.Driver = driver;
                cnnMyob.WriteDatafilePath = cnnMyob.ReadDatafilePath = datafilePath;
                cnnMyob.ExecutablePath = executablePath;
                cnnMyob.Username = username;
                cnnMyob.Password = password;
                cnnMyob.TestConnection();
                return true;
            }
            catch (UserException ex)
            {
                ServerLogging.LogEvent("Failed to test the connection (using custom details) to MYOB", ex);
                throw new FaultException<AFMFault>(new AFMFault(ex.Message, true));
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to test the connection (using custom details) to MYOB", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Tests the connection to the ACT Database
        /// </summary>
        public void TestActConnection()
        {
            try
            {
                // Uses the processor built by the last Initialise, so it checks the saved ACT!
                // settings rather than anything not yet saved.
                this.ActProcessor.Validate();
            }
            catch (UserException ex)
            {
                ServerLogging.LogEvent("Failed to test the connection to the ACT database", ex);
                throw new FaultException<AFMFault>(new AFMFault(ex.Message, true));
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to test the connection to the ACT database", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Tests the connection to the ACT Database using custom config details
        /// </summary>
        public void TestCustomActConnection(String padFilename, String username, String password)
        {
            try
            {
                // A throwaway processor with a null configuration lets ACT! settings be tested
                // without touching the running processor or saving them.
                ActProcessor processor = new ActProcessor(this);
                processor.Initialise(padFilename, username, password, null);
                processor.Validate();
            }
            catch (UserException ex)
            {
                ServerLogging.LogEvent("Failed to test the connection (using custom details) to the ACT database", ex);
                throw new FaultException<AFMFault>(new AFMFault(ex.Message, true));
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to test the connection (using custom details) to the ACT database", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Gets the user logons of the specified PAD file
        /// </summary>
        public List<String> GetUserLogons(String padFilename, String username, String password)
        {
            try
            {
                ActProcessor processor = new ActProcessor(this);
                processor.Initialise(padFilename, username, password, null);
                // Same throwaway processor approach as TestCustomActConnection; the logons come
                // from the database named by the given PAD file and credentials.
                return processor.GetUserLogons();
            }
            catch (UserException ex)
            {
                ServerLogging.LogEvent("Failed to retrive the list of user logins (using custom details) from the ACT database", ex);
                throw new FaultException<AFMFault>(new AFMFault(ex.Message, true));
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to retrive the list of user logins (using custom details) from the ACT database", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Gets the contact field information from the specified PAD file
        /// </summary>
        public List<ActFieldInfo> GetAllFields(String padFilename, String username, String password, Boolean includeReadOnlyFields)
        {
            try
            {
                ActProcessor processor = new ActProcessor(this);
                processor.Initialise(padFilename, username, password, null);
                // includeReadOnlyFields is passed through so the caller decides whether read-only
                // ACT! fields are listed.
                return processor.GetAllFields(includeReadOnlyFields);
            }
            catch (UserException ex)
            {
                ServerLogging.LogEvent("Failed to retreive all the fields from the ACT database", ex);
                throw new FaultException<AFMFault>(new AFMFault(ex.Message, true));
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to retreive all the fields from the ACT database", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Forces the processor to start
        /// NOTE:   the polling timer must be left on EVEN if the processors are disabled otherwise this won't work
        ///         since it only does anything when the timer elapses
        /// </summary>
        public void ForceProcessorStart()
        {
            try
            {
                // Only raises the flag; the work happens on the next poll, within about 15 seconds
                // once any poll in progress has finished.
                this.ForceActProcessorStart = true;
            }
            catch (UserException ex)
            {
                ServerLogging.LogEvent("Failed to set the flag to start the summary info field update on the next poll", ex);
                throw new FaultException<AFMFault>(new AFMFault(ex.Message, true));
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to set the flag to start the summary info field update on the next poll", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Forces the automatic import to start by setting the flag used by the service
        /// </summary>
        public void ForceAutoImport()
        {
            try
            {
                // The next poll refreshes the caches at once and then runs only auto-import,
                // provided it is enabled and a licence is unexpired; the flag is cleared either
                // way.
                this.ForceAutoImportStart = true;
            }
            catch (UserException ex)
            {
                ServerLogging.LogEvent("Failed to set the flag to start the automatic import on the next poll", ex);
                throw new FaultException<AFMFault>(new AFMFault(ex.Message, true));
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to set the flag to start the automatic import on the next poll", ex);
                throw ex;
            }
        }            

        /// <summary>
        /// Forces the automatic link to start by setting the flag used by the service
        /// </summary>
        public void ForceAutoLink()
        {
            try
            {
                // The next poll refreshes the caches at once and then runs only auto-link,
                // provided it is enabled and a licence is unexpired; the flag is cleared either
                // way.
                this.ForceAutoLinkStart = true;
            }
            catch (UserException ex)
            {
                ServerLogging.LogEvent("Failed to set the flag to start the automatic link on the next poll", ex);
                throw new FaultException<AFMFault>(new AFMFault(ex.Message, true));
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to set the flag to start the automatic link on the next poll", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Gets the processors status
        /// </summary>
        public AFMProcessorStatus GetProcessorStatus()
        {
            try
            {
                // Returns a new, empty status object when no processor has been created.
                if (this.ActProcessor != null)
                    return this.ActProcessor.GetProcessorStatus();
                return new AFMProcessorStatus();
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to retrieve the AFM processor status", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validates the specified ACT fields
        /// </summary>
        public void ValidateActFields(String padFilename, String username, String password, String mappingXML)
        {
            try
            {
                ActProcessor processor = new ActProcessor(this);
                // The mapping XML is passed as the processor configuration, and Validate runs
                // before ValidateACTFields, so a connection problem is reported before any field
                // problem.
                processor.Initialise(padFilename, username, password, mappingXML);
                processor.Validate();
                processor.ValidateACTFields();
            }
            catch (UserException ex)
            {
                ServerLogging.LogEvent("Failed to test the connection (using custom details) to the ACT database", ex);
                throw new FaultException<AFMFault>(new AFMFault(ex.Message, true));
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to test the connection (using custom details) to the ACT database", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Determines if a login is required based on the presence of an encrypted link password
        /// </summary>
        public Boolean IsLoginRequired()
        {
            // Any non-empty stored link password turns the password check in Login on; when it is
            // null or empty Login skips straight to the licence checks.
            if (!String.IsNullOrEmpty(ConfigHelper.EncryptedLinkPassword))
                return true;
            return false;
        }

        /// <summary>
        /// Logs in using the encrypted password provided
        /// </summary>
        public AFMUser Login(String password, String actUsername, out String message, out int resultCode)
        {
            try
            {
                // resultCode stays 0 for a plain success, becomes 2 when the licence expires
                // within 30 days and 3 when the login relies on the trial. A null return with a
                // message means the login was refused.
                message = null;
                resultCode = 0;

                // Check the link password if specified
                if (this.IsLoginRequired() && AFMSecurity.Encrypt(password, "<LINK_PASSWORD_KEY>") != ConfigHelper.EncryptedLinkPassword)
                {
                    // Reached when the supplied password, encrypted with the fixed key, does not
                    // equal the stored encrypted value; no licence is assigned in that case.
                    message = "The AFM password provided is incorrect.\n\nPlease try again.";
                    return null;
                }
                
                // Check if there is a valid user registration
                Boolean regChanged = false;
                // AssignUsername returns the licence tied to this ACT! username, possibly
                // assigning one, and reports through regChanged whether the set changed; any
                // change is saved to configuration straight away. A null result sends the login to
                // the trial checks below.
                AFMRegistration reg = this.Registrations.AssignUsername(actUsername, out regChanged);
                if (regChanged)
                    ConfigHelper.Registrations = this.Registrations.GetXML();

                // Check the user permissions
                AFMUser user = this.UserManager.GetUser(actUsername);

                // Check if any user licenses exist
                if (reg != null)
                {
                    // Check if the user license has expired
                    if (reg.HasExpired)
                    {
                        // An expired licence ends the login here, even when an unexpired trial
                        // exists.
                        message = "Your user license has expired and can no longer be used.\n\nPlease renew your license in the AFM Server Administrator before trying again.";
                        return null;
                    }

                    // Check if the user license is due to expire in the next 30 days
                    if(reg.WillExpireWithin30Days)
                    {
                        // Expiry within 30 days still lets the user in, subject to the permission
                        // check below, but returns this warning with resultCode 2.
                        message = String.Format("One or more of your user licenses will expire in {0} day(s), after which you won't be eligible for Contact Field Sync, upgrades or support.\n\nIt is recommended that you renew your licenses in the AFM Server Administrator and check the fennevia web site regularly for updates.", reg.DaysToExpiryDate);
                        resultCode = 2;
                    }

                    // Update the AFM version being used each time a user logs in with a valid license
                    if (!reg.HasExpired && reg.AFMVersion != this.ServerVersion)
                    {
                        // The licence's stored AFM version is brought in line with this server's
                        // ServerVersion and the registrations are saved.
                        AFMRegistrations.SetAFMVersion(reg);
                        ConfigHelper.Registrations = this.Registrations.GetXML();
                    }

                    // Return the user details
                    if(user.HasBasic)
                        return user;
                    
                    // Reached when the user's permissions lack HasBasic; the licence assigned
                    // above stays assigned to this username.
                    message = "You do not have permission to connect to this AFM Server.\n\nPlease contact your administrator or use the AFM Server Administrator tool to grant basic login permissions and try again.";
                    return null;
                }

                // Check if there is a trial activation
                if (this.TrialActivation != null)
                {
                    // Check if the trial has expired
                    if (this.TrialActivation.HasExpired)
                    {
                        // The wording depends only on whether any licences exist at all.
                        if (this.Registrations.Any())
                            message = "There are no free user licenses and the trial period has expired.\n\nPlease add or renew at least one user license using the Server Administrator and try again.";
                        else
                            message = "The trial period has expired. Please add at least one user license using the Server Administrator and try again.";
                        return null;
                    }

                    // The trial countdown is returned as the message even on success, together
                    // with resultCode 3.
                    message = String.Format("There are {0} day(s) left of your trial.\n\nOnce the trial period is over you will need to add at least one user license using the Server Administrator to continue using the software.", this.TrialActivation.DaysToExpiryDate);
                    resultCode = 3;

                    // Return the user details
                    if (user.HasBasic)
                        return user;

                    message = "You do not have permission to connect to this AFM Server.\n\nPlease contact your administrator or use the AFM Server Administrator tool to grant basic login permissions and try again.";
                    return null;
                }

                // Return an error
                message = "No trial period has been setup for this server. Please activate the trial period or add at least one user license using the Server Administrator and try again.";
                // Neither a licence nor a trial is available for this user.
                return null;
            }
            catch (Exception ex)
            {
                // Log to event viewer and re-throw
                ServerLogging.LogEvent("Failed to login to the AFM Service", ex);
                // Unexpected failures reach the client as a plain exception, not as an AFMFault.
                throw new Exception("Failed to login to the AFM Service", ex);
            }
        }

        #endregion

        #region MYOB Cache functions

        /// <summary>
        /// Refreshes the entire cache for all tables
        /// </summary>
        public void RefreshEntireCache()
        {
            // Declared outside the try so finally can disconnect whichever connection is open when
            // an exception occurs.
            MyobConnection cnnMyob = null;
            try
            {
                // When another refresh is running, the method returns at once without refreshing
                // and without telling the caller.
                if (!AFMService.IsRefreshingCache)
                {
                    AFMService.IsRefreshingCache = true;
                    DateTime startTime = DateTime.Now;
                    ServerLogging.LogTraceEvent("CACHE: RefreshEntireCache started");

                    // Self explanatory really...
                    cnnMyob = this.GetNewReadOnlyConnection();
                    // The nine larger tables each get a fresh read-only connection; the ten small
                    // lists from TaxCodes onward share the last one. Each logged duration is
                    // seconds since startTime, so the figures are cumulative.
                    this.CustomerCards.Refresh(cnnMyob);
                    ServerLogging.LogTraceEvent("CACHE: CustomerCards complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);

                    cnnMyob.Disconnect();
                    // Clearing the variable before opening the next connection means that if
                    // GetNewReadOnlyConnection throws, finally does not disconnect the connection
                    // just closed a second time.
                    cnnMyob = null;
                    cnnMyob = this.GetNewReadOnlyConnection();
                    this.SupplierCards.Refresh(cnnMyob);
                    ServerLogging.LogTraceEvent("CACHE: SupplierCards complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);

                    cnnMyob.Disconnect();
                    cnnMyob = null;
                    cnnMyob = this.GetNewReadOnlyConnection();
                    this.Sales.Refresh(cnnMyob);
                    ServerLogging.LogTraceEvent("CACHE: Sales complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);

                    cnnMyob.Disconnect();
                    cnnMyob = null;
                    cnnMyob = this.GetNewReadOnlyConnection();
                    this.SaleLines.Refresh(cnnMyob);
                    ServerLogging.LogTraceEvent("CACHE: SaleLines complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);

                    cnnMyob.Disconnect();
                    cnnMyob = null;
                    cnnMyob = this.GetNewReadOnlyConnection();
                    this.Purchases.Refresh(cnnMyob);
                    ServerLogging.LogTraceEvent("CACHE: Purchases complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);

                    cnnMyob.Disconnect();
                    cnnMyob = null;
                    cnnMyob = this.GetNewReadOnlyConnection();
                    this.PurchaseLines.Refresh(cnnMyob);
                    ServerLogging.LogTraceEvent("CACHE: PurchaseLines complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);

                    cnnMyob.Disconnect();
                    cnnMyob = null;
                    cnnMyob = this.GetNewReadOnlyConnection();
                    this.Employees.Refresh(cnnMyob);
                    ServerLogging.LogTraceEvent("CACHE: Employees complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);

                    cnnMyob.Disconnect();
                    cnnMyob = null;
                    cnnMyob = this.GetNewReadOnlyConnection();
                    this.Items.Refresh(cnnMyob);
                    ServerLogging.LogTraceEvent("CACHE: Items complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);

                    cnnMyob.Disconnect();
                    cnnMyob = null;
                    cnnMyob = this.GetNewReadOnlyConnection();
                    this.ItemLocations.Refresh(cnnMyob);
                    ServerLogging.LogTraceEvent("CACHE: ItemLocations complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);

                    cnnMyob.Disconnect();
                    cnnMyob = null;
                    cnnMyob = this.GetNewReadOnlyConnection();
                    this.TaxCodes.Refresh(cnnMyob);
                    ServerLogging.LogTraceEvent("CACHE: TaxCodes complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);
                    // From here on the remaining lookup lists reuse the connection opened for
                    // TaxCodes.
                    this.CostCentres.Refresh(cnnMyob);
                    ServerLogging.LogTraceEvent("CACHE: CostCentres complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);
                    this.ShippingMethods.Refresh(cnnMyob);
                    ServerLogging.LogTraceEvent("CACHE: ShippingMethods complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);
                    this.ReferralSources.Refresh(cnnMyob);
                    ServerLogging.LogTraceEvent("CACHE: ReferralSources complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);
                    this.PaymentMethods.Refresh(cnnMyob);
                    ServerLogging.LogTraceEvent("CACHE: PaymentMethods complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);
                    this.Jobs.Refresh(cnnMyob);
                    ServerLogging.LogTraceEvent("CACHE: Jobs complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);
                    this.Activities.Refresh(cnnMyob);
                    ServerLogging.LogTraceEvent("CACHE: Activities complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);
                    this.Accounts.Refresh(cnnMyob);
                    ServerLogging.LogTraceEvent("CACHE: Accounts complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);
                    this.Locations.Refresh(cnnMyob);
                    ServerLogging.LogTraceEvent("CACHE: Locations complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);
                    this.CustomLists.Refresh(cnnMyob);
                    ServerLogging.LogTraceEvent("CACHE: CustomLists complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);

                    ServerLogging.LogTraceEvent("CACHE: RefreshEntireCache complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);
                    // The flag is cleared here on success and in both catch blocks, so a failed
                    // refresh does not block later ones.
                    AFMService.IsRefreshingCache = false;
                }
            }
            catch (UserException ex)
            {
                // A UserException becomes an AFMFault for WCF clients; callers inside this class,
                // the polling timer, Initialise and the reload thread, catch and log both kinds.
                AFMService.IsRefreshingCache = false;
                ServerLogging.LogEvent("Failed to refresh the entire MYOB cache", ex);
                throw new FaultException<AFMFault>(new AFMFault(ex.Message, true));
            }
            catch (System.Exception ex)
            {
                AFMService.IsRefreshingCache = false;
                ServerLogging.LogEvent("Failed to refresh the entire cache", ex);
                throw new Exception("Failed to refresh the entire cache", ex);
            }
            finally
            {
                // Disconnects the last connection opened, whether the refresh finished or failed
                // part way.
                if (cnnMyob != null)
                {
                    cnnMyob.Disconnect();
                    cnnMyob = null;
                }
            }
        }

        /// <summary>
        /// Refreshes the Customer and Supplier cards collection
        /// </summary>
        public void RefreshCardsCache()
        {
            // Same pattern as RefreshEntireCache for six tables: customers, suppliers, sales, sale
            // lines, purchases and purchase lines, each on its own connection and behind the same
            // IsRefreshingCache guard.
            MyobConnection cnnMyob = null;
            try
            {
                if (!AFMService.IsRefreshingCache)
                {
                    AFMService.IsRefreshingCache = true;
                    DateTime startTime = DateTime.Now;
                    ServerLogging.LogTraceEvent("CACHE: RefreshCardsCache started");

                    cnnMyob = this.GetNewReadOnlyConnection();
                    this.CustomerCards.Refresh(cnnMyob);
                    ServerLogging.LogTraceEvent("CACHE: CustomerCards complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);

                    cnnMyob.Disconnect();
                    cnnMyob = null;
                    cnnMyob = this.GetNewReadOnlyConnection();
                    this.SupplierCards.Refresh(cnnMyob);
                    ServerLogging.LogTraceEvent("CACHE: SupplierCards complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);
                    
                    cnnMyob.Disconnect();
                    cnnMyob = null;
                    cnnMyob = this.GetNewReadOnlyConnection();
                    this.Sales.Refresh(cnnMyob);
                    ServerLogging.LogTraceEvent("CACHE: Sales complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);

                    cnnMyob.Disconnect();
                    cnnMyob = null;
                    cnnMyob = this.GetNewReadOnlyConnection();
                    this.SaleLines.Refresh(cnnMyob);
                    ServerLogging.LogTraceEvent("CACHE: SaleLines complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);

                    cnnMyob.Disconnect();
                    cnnMyob = null;
                    cnnMyob = this.GetNewReadOnlyConnection();
                    this.Purchases.Refresh(cnnMyob);
                    ServerLogging.LogTraceEvent("CACHE: Purchases complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);

                    cnnMyob.Disconnect();
                    cnnMyob = null;
                    cnnMyob = this.GetNewReadOnlyConnection();
                    this.PurchaseLines.Refresh(cnnMyob);
                    ServerLogging.LogTraceEvent("CACHE: PurchaseLines complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);

                    ServerLogging.LogTraceEvent("CACHE: RefreshCardsCache complete. Duration: " + (DateTime.Now - startTime).TotalSeconds);
                    AFMService.IsRefreshingCache = false;
                }
            }
            catch (UserException ex)
            {
                AFMService.IsRefreshingCache = false;
                ServerLogging.LogEvent("Failed to refresh the MYOB Cards cache", ex);
                throw new FaultException<AFMFault>(new AFMFault(ex.Message, true));
            }
            catch (System.Exception ex)
            {
                AFMService.IsRefreshingCache = false;
                ServerLogging.LogEvent("Failed to refresh the MYOB Cards cache", ex);
                throw new Exception("Failed to refresh the MYOB Cards cache", ex);
            }
            finally
            {
                if (cnnMyob != null)
                    cnnMyob.Disconnect();
                cnnMyob = null;
            }
        }

        /// <summary>
        /// Refreshes or adds a card in the cache
        /// Do not expose this method or let it be called via any cache opperations - it could cause locks if not done properly
        /// </summary>
        private void RefreshCardInCache(int cardRecordID, MyobCardType cardType)
        {
            // Updates or inserts a single card; it neither checks nor sets IsRefreshingCache.
            MyobConnection cnnMyob = null;
            try
            {
                cnnMyob = this.GetNewReadOnlyConnection();
                // SupplierCard goes to the supplier cache; every other card type goes to the
                // customer cache.
                if (cardType == MyobCardType.SupplierCard)
                    this.SupplierCards.UpdateCard(cnnMyob, cardRecordID);
                else
                    this.CustomerCards.UpdateCard(cnnMyob, cardRecordID);
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to update/insert the MYOB cards into the cache", ex);
                throw new Exception("Failed to update/insert the MYOB cards into the cache", ex);
            }
            finally
            {
                if (cnnMyob != null)
                    cnnMyob.Disconnect();
                // Do not set to null - let finalize call it if required
            }
        }

        /// <summary>
        /// Refreshes the Item and Items Locations cache
        /// </summary>
        public void RefreshItemsCache()
        {
            MyobConnection cnnMyob = null;
            try
            {
                if (!AFMService.IsRefreshingCache)
                {
                    AFMService.IsRefreshingCache = true;
                    ServerLogging.LogTraceEvent("CACHE: RefreshItemsCache started");
                    // Items and item locations share one connection, unlike the connection per
                    // table in RefreshEntireCache.
                    cnnMyob = this.GetNewReadOnlyConnection();
                    this.Items.Refresh(cnnMyob);
                    this.ItemLocations.Refresh(cnnMyob);
                    ServerLogging.LogTraceEvent("CACHE: RefreshItemsCache complete");
                    AFMService.IsRefreshingCache = false;
                }
            }
            catch (UserException ex)
            {
                AFMService.IsRefreshingCache = false;
                ServerLogging.LogEvent("Failed to refresh the MYOB Items cache", ex);
                throw new FaultException<AFMFault>(new AFMFault(ex.Message, true));
            }
            catch (System.Exception ex)
            {
                AFMService.IsRefreshingCache = false;
                ServerLogging.LogEvent("Failed to refresh the MYOB Items cache", ex);
                throw new Exception("Failed to refresh the cards cache", ex);
            }
            finally
            {
                if (cnnMyob != null)
                    cnnMyob.Disconnect();
            }
        }

        #endregion

        #region MYOB functions


        /// <summary>
        /// Gets the MyobCard based on the record ID
        /// </summary>
        public MyobCard GetMyobCardUsingRecordID(int cardRecordID, string cardTypeID)
        {
            try
            {
                // Reads the card live from MYOB through MyobCommand, not from the caches. Only the
                // type ID "S" selects a supplier; any other value, including null, loads a
                // customer card.
                MyobCommand command = new MyobCommand();
                if (cardTypeID == "S")
                    return command.LoadSupplierCardByRecordID(cardRecordID);
                return command.LoadCustomerCardByRecordID(cardRecordID);
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to retreive the MyobCard using the card record ID: " + cardRecordID + ", card type ID: " + cardTypeID, ex);
                throw new Exception("Failed to retreive the MyobCard using the card record ID: " + cardRecordID + ", card type ID: " + cardTypeID, ex);
            }
        }

        /// <summary>
        /// Determines if categories are being used in MYOB
        /// </summary>
        public Boolean AreCategoriesInUse()
        {
            try
            {
                // Asked live through MyobCommand on each call; no cache holds this answer.
                MyobCommand command = new MyobCommand();
                return command.AreCategoriesInUse();
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to determine if categories are being used in MYOB", ex);
                throw new Exception("Failed to determine if categories are being used in MYOB", ex);
            }
        }

        /// <summary>
        /// Gets the MyobDatafileDetails based on the MyobConnection details provided
        /// </summary>
        public MyobDatafileDetails GetMyobDatafileDetails(string datafilePath, string executablePath, string username, string password)
        {
            try
            {
                // Builds a read-only connection from the path and credentials supplied, using the
                // one path for both reading and writing, rather than from the saved settings.
                MyobConnection cnnMyob = new MyobConnection(MyobIdentifyMode.IdentifyByCardID, MyobAccessType.ReadOnly);
                cnnMyob.WriteDatafilePath = cnnMyob.ReadDatafilePath = datafilePath;
                cnnMyob.ExecutablePath = executablePath;
                cnnMyob.Username = username;
                cnnMyob.Password = password;

                MyobCommand command = new MyobCommand();
                try
                {
                    return command.GetDatafileDetails(cnnMyob);
                }
                finally
                {
                    cnnMyob.Disconnect(); // the command keeps a connection it is given open
                }
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to retrieve the MYOB datafile details", ex);
                throw new Exception("Failed to retrieve the MYOB datafile details", ex);
            }          
        }

        /// <summary>
        /// Checks if the user has licensed ACT! using the AFM software
        /// </summary>
        /// <param name="username"></param>
        private void CheckRegistration(string username)
        {
            // Check the registrations
            AFMRegistration reg = this.Registrations.Where(x => x.AssignedACTUsername != null && x.AssignedACTUsername.Equals(username, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
            // Matches the licence whose assigned username equals this one ignoring case, skipping
            // unassigned licences. No licence but a trial passes unless the trial has expired; no
            // licence and no trial fails; an assigned expired licence fails; an assigned current
            // licence passes.
            if (reg == null && this.TrialActivation != null)
            {
                // If no registration exists i.e. no user is logged in atm, check the trial activation
                // Check if the trial has expired
                if (this.TrialActivation.HasExpired)
                    throw new FaultException<AFMFault>(new AFMFault("The trial has expired.\n\nPlease contact your server administrator to add at least one user license so you can continue to use the software.", true));
            }
            else if (reg == null)
            {
                // not assigned
                throw new FaultException<AFMFault>(new AFMFault("Your session has expired.\n\nPlease contact your server administrator to renew your user license or activate the trial so you can continue to use the software.", true));
            }
            else if (reg != null && reg.HasExpired)
            {
                // Check if assigned but expired
                throw new FaultException<AFMFault>(new AFMFault("Your user license has expired.\n\nPlease contact your server administrator to renew your user license so you can continue to use the software.", true));
            }
        }

        /// <summary>
        /// Gets the MyobCacheCard for the specified card record id
        /// </summary>
        public MyobCacheCustomerCard GetMyobCacheCustomerCard(int cardRecordID, string username)
        {
            // Check the registration
            this.CheckRegistration(username);
            // CheckRegistration runs before the try, so its AFMFault reaches the client unchanged
            // instead of being wrapped below.
            try
            {
                return this.CustomerCards.GetCard(cardRecordID);
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to retreive the MyobCacheCard using the card record ID: " + cardRecordID, ex);
                throw new Exception("Failed to retreive the MyobCacheCard using the card record ID: " + cardRecordID, ex);
            }
        }
        
        /// <summary>
        /// Gets the MyobCacheSupplierCard based on the card record ID
        /// </summary>
        public MyobCacheSupplierCard GetMyobCacheSupplierCard(int cardRecordID, string username)
        {
            // Check the registration
            this.CheckRegistration(username);
            try
            {
                // Same as the customer lookup: the licence is checked first, then the card comes
                // from the supplier cache.
                return this.SupplierCards.GetCard(cardRecordID);
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to retreive the MyobCacheSupplierCard using the card record ID: " + cardRecordID, ex);
                throw new Exception("Failed to retreive the MyobCacheSupplierCard using the card record ID: " + cardRecordID, ex);
            }
        }

        /// <summary>
        /// Gets the MyobCacheCardLites
        /// </summary>
        public List<MyobCacheCardLite> GetAllMyobCacheCustomerCards()
        {
            try
            {
                // Returns the cache's lite form of every customer card; this takes no username and
                // does not call CheckRegistration.
                return this.CustomerCards.GetAllLiteCards();
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("GetAllMyobCacheCustomerCards: Failed to return all the MYOB customer cards from the cache", ex);
                throw new Exception("GetAllMyobCacheCustomerCards: Failed to return all the MYOB customer cards from the cache", ex);
            }
        }

        /// <summary>
        /// Gets the MyobCacheCardLites
        /// </summary>
        public List<MyobCacheCardLite> GetAllMyobCacheSupplierCards()
        {
            try
            {
                return this.SupplierCards.GetAllLiteCards();
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("GetAllMyobCacheSupplierCards: Failed to return all the MYOB supplier cards from the cache", ex);
                throw new Exception("GetAllMyobCacheSupplierCards: Failed to return all the MYOB supplier cards from the cache", ex);
            }
        }

        /// <summary>
        /// Gets all the card addresses based on the specified card record ID
        /// </summary>
        public List<MyobCacheCardAddress> GetMyobCacheCardAddresses(int cardRecordID)
        {
            try
            {
                // Addresses are read live through MyobCommand rather than from any cache object.
                MyobCommand command = new MyobCommand();
                return command.GetCardAddresses(cardRecordID);
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to return the MYOB card addresses for card record ID: " + cardRecordID, ex);
                throw new Exception("Failed to return the MYOB card addresses for card record ID: " + cardRecordID, ex);
            }
        }

        /// <summary>
        /// Gets all the sales based on the specified card record ID from the cache. If no card record ID is specified
        /// then all the sales are returned
        /// </summary>
        public List<MyobCacheSale> GetMyobCacheSales(int cardRecordID, Boolean includeJobDetails)
        {
            try
            {
                // With job details the sales cache is given the SaleLines cache to draw on;
                // Int32.MaxValue is passed as the count so no realistic number of sales is cut
                // off.
                if(includeJobDetails)
                    return this.Sales.GetSales(cardRecordID, this.SaleLines, Int32.MaxValue);
                return this.Sales.GetSales(cardRecordID, Int32.MaxValue);
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to return the MYOB sales from the cache for card record ID: " + cardRecordID, ex);
                throw new Exception("Failed to return the MYOB sales from the cache for card record ID: " + cardRecordID, ex);
            }
        }

        /// <summary>
        /// Gets all the sale lines based on the specified sale ID
        /// </summary>
        public List<MyobCacheSaleLine> GetMyobCacheSaleLines(int saleID)
        {
            try
            {
                return this.SaleLines.GetSaleLines(saleID);
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to return the MYOB sales lines from the cache for sale ID: " + saleID, ex);
                throw new Exception("Failed to return the MYOB sales lines from the cache for sale ID: " + saleID, ex);
            }
        }

        /// <summary>
        /// Gets all the purchases based on the specified card record ID from the cache. If no card record ID is specified
        /// then all the purchases are returned
        /// </summary>
        public List<MyobCachePurchase> GetMyobCachePurchases(int cardRecordID)
        {
            try
            {
                // Same unlimited count as GetMyobCacheSales, with no job-details variant.
                return this.Purchases.GetPurchases(cardRecordID, Int32.MaxValue);
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to return the MYOB purchases from the cache for card record ID: " + cardRecordID, ex);
                throw new Exception("Failed to return the MYOB purchases from the cache for card record ID: " + cardRecordID, ex);
            }
        }

        /// <summary>
        /// Gets all the purchase lines based on the specified purchase ID
        /// </summary>
        public List<MyobCachePurchaseLine> GetMyobCachePurchaseLines(int purchaseID)
        {
            try
            {
                return this.PurchaseLines.GetPurchaseLines(purchaseID);
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to return the MYOB purchase lines from the cache for purchase ID: " + purchaseID, ex);
                throw new Exception("Failed to return the MYOB purchase lines from the cache for purchase ID: " + purchaseID, ex);
            }
        }
	
        /// <summary>
        /// Gets all the active MYOB employees from the cache
        /// </summary>
        public List<MyobCacheEmployee> GetMyobCacheActiveEmployees()
        {
            try
            {
                return this.Employees.GetAllActiveEmployees();
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to return the active MYOB employees from the cache", ex);
                throw new Exception("Failed to return the active MYOB employees from the cache", ex);
            }
        }

        /// <summary>
        /// Gets all the MYOB items based on a search string from the cache
        /// </summary>
        public List<MyobCacheItem> GetMyobCacheItems(Boolean activeOnly, String searchText, Int32 startingIndex, Int32 count, out Int32 totalCount, out Int32 allItemsCount)
        {
            try
            {
                totalCount = 0;
                allItemsCount = 0;
                // Filtering and paging happen in the items cache, which also receives
                // ItemLocations; totalCount and allItemsCount are filled by that call. Initialise
                // calls this with true, null, 0 and 500.
                return this.Items.GetAllItems(activeOnly, searchText, this.ItemLocations, startingIndex, count, out totalCount, out allItemsCount);
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to return the MYOB items from the cache", ex);
                throw new Exception("Failed to return the MYOB items from the cache", ex);
            }
        }

        /// <summary>
        /// Gets all the MYOB tax codes from the cache
        /// </summary>
        public List<MyobCacheTaxCode> GetMyobTaxCodes()
        {
            try
            {
                return this.TaxCodes.GetAllTaxCodes();
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to return all the MYOB tax codes from the cache", ex);
                throw new Exception("Failed to return all the MYOB tax codes from the cache", ex);
            }
        }

        /// <summary>
        /// Gets all the MYOB cost centres from the cache
        /// </summary>
        public List<MyobCacheCostCentre> GetMyobCostCentres()
        {
            try
            {
                return this.CostCentres.GetAllCostCentres();
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to return all the MYOB cost centres from the cache", ex);
                throw new Exception("Failed to return all the MYOB cost centres from the cache", ex);
            }
        }

        /// <summary>
        /// Gets all the MYOB accounts from the cache
        /// </summary>
        public List<MyobCacheAccount> GetMyobAccounts()
        {
            try
            {
                return this.Accounts.GetAllAccounts();
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to return all the MYOB accounts from the cache", ex);
                throw new Exception("Failed to return all the MYOB accounts from the cache", ex);
            }
        }

        /// <summary>
        /// Gets all the MYOB locations from the cache
        /// </summary>
        public List<MyobCacheLocation> GetMyobLocations()
        {
            try
            {
                // Unlike the other list getters, this asks the locations cache for active entries
                // only.
                return this.Locations.GetAllActiveLocations();
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to return all the active MYOB locations from the cache", ex);
                throw new Exception("Failed to return all the active MYOB locations from the cache", ex);
            }
        }

        /// <summary>
        /// Gets all the MYOB custom lists from the cache
        /// </summary>
        public List<MyobCacheCustomList> GetMyobCustomLists()
        {
            try
            {
                return this.CustomLists.GetAllCustomLists();
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to return all the MYOB custom lists from the cache", ex);
                throw new Exception("Failed to return all the MYOB custom lists from the cache", ex);
            }
        }

        /// <summary>
        /// Gets all the MYOB activities from the cache
        /// </summary>
        public List<MyobCacheActivity> GetMyobActivities()
        {
            try
            {
                return this.Activities.GetAllActivities();
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to return all the MYOB activities from the cache", ex);
                throw new Exception("Failed to return all the MYOB activities from the cache", ex);
            }
        }

        /// <summary>
        /// Gets all the MYOB payment methods from the cache
        /// </summary>
        public List<MyobCachePaymentMethod> GetMyobPaymentMethods()
        {
            try
            {
                return this.PaymentMethods.GetAllPaymentMethods();
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to return all the MYOB payment methods from the cache", ex);
                throw new Exception("Failed to return all the MYOB payment methods from the cache", ex);
            }
        }

        /// <summary>
        /// Gets all the MYOB shipping methods from the cache
        /// </summary>
        public List<MyobCacheShippingMethod> GetMyobShippingMethods()
        {
            try
            {
                return this.ShippingMethods.GetAllShippingMethods();
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to return all the MYOB shipping methods from the cache", ex);
                throw new Exception("Failed to return all the MYOB shipping methods from the cache", ex);
            }
        }

        /// <summary>
        /// Gets all the MYOB referral sources from the cache
        /// </summary>
        public List<MyobCacheReferralSource> GetMyobReferralSources()
        {
            try
            {
                return this.ReferralSources.GetAllReferralSources();
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to return all the MYOB referral sources from the cache", ex);
                throw new Exception("Failed to return all the MYOB referral sources from the cache", ex);
            }
        }

        /// <summary>
        /// Gets all the MYOB jobs from the cache
        /// </summary>
        public List<MyobCacheJob> GetMyobJobs()
        {
            try
            {
                return this.Jobs.GetAllJobs();
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to return all the MYOB jobs from the cache", ex);
                throw new Exception("Failed to return all the MYOB jobs from the cache", ex);
            }
        }

        /// <summary>
        /// Gets the MYOB sale based on the ID provided
        /// </summary>
        public MyobSale GetMyobSale(int saleID)
        {
            try
            {
                MyobCommand command = new MyobCommand();
                // Loads the full sale live from MYOB through MyobCommand, not from the sales
                // cache.
                return command.LoadSale(saleID);
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to retrieve the MYOB sale using ID: " + saleID, ex);
                throw new Exception("Failed to retrieve the MYOB sale using ID: " + saleID, ex);
            }
        }

        /// <summary>
        /// Gets the invoice chart based on the customer card id provided
        /// </summary>
        public AFMChart GetMyobInvoiceChart(int cardRecordID)
        {
            try
            {
                // Built from the cached sales for this card.
                return this.Sales.GetInvoiceChart(cardRecordID);
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to retrieve the invoice chart using card record ID: " + cardRecordID, ex);
                throw new Exception("Failed to retrieve the invoice chart using card record ID: " + cardRecordID, ex);
            }
        }

        /// <summary>
        /// Gets the sales by item chart based on the card record id provided
        /// </summary>
        public AFMChart GetMyobItemSalesChart(int cardRecordID)
        {
            try
            {
                // Built from the cached sale lines, with the items cache passed in for item
                // details.
                return this.SaleLines.GetItemSalesChart(cardRecordID, this.Items);
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to retrieve the item sales chart using card record ID: " + cardRecordID, ex);
                throw new Exception("Failed to retrieve the item sales chart using card record ID: " + cardRecordID, ex);
            }
        }

        /// <summary>
        /// Gets the purchased chart based on the card record id provided
        /// </summary>
        public AFMChart GetMyobPurchasesChart(int cardRecordID)
        {
            try
            {
                return this.Purchases.GetInvoiceChart(cardRecordID);
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to retrieve the purchased invoice chart using card record ID: " + cardRecordID, ex);
                throw new Exception("Failed to retrieve the purchased invoice chart using card record ID: " + cardRecordID, ex);
            }
        }

        /// <summary>
        /// Gets the purchases by item chart based on the card record id provided
        /// </summary>
        public AFMChart GetMyobItemPurchasesChart(int cardRecordID)
        {
            try
            {
                // Built from the cached purchase lines, with the items cache passed in for item
                // details.
                return this.PurchaseLines.GetItemPurchasesChart(cardRecordID, this.Items);
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to retrieve the item purchases chart using card record ID: " + cardRecordID, ex);
                throw new Exception("Failed to retrieve the item purchases chart using card record ID: " + cardRecordID, ex);
            }
        }

        /// <summary>
        /// Loads the new MYOB card so the reference fields can be read
        /// </summary>
        public MyobCard LoadExistingCard(MyobCard myobCard)
        {
            try
            {
                // Catch order matters: an AFMFault from MyobCommand is logged and passed on as it
                // is, a UserException is turned into one, and anything else is wrapped in a plain
                // Exception.
                MyobCommand command = new MyobCommand();
                return command.LoadExistingCard(myobCard);
            }
            catch (FaultException<AFMFault> ex)
            {
                ServerLogging.LogEvent("Failed to load the existing the card from MYOB based on the card details provided", ex);
                throw ex;
            }
            catch (UserException ex)
            {
                ServerLogging.LogEvent("Failed to load the existing the card from MYOB based on the card details provided", ex);
                throw new FaultException<AFMFault>(new AFMFault(ex.Message, true));
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to load the existing the card from MYOB based on the card details provided", ex);
                throw new Exception("Failed to load the existing the card from MYOB based on the card details provided", ex);
            }
        }

        /// <summary>
        /// Adds or updates the card in MYOB
        /// </summary>
        public AddUpdateResult AddUpdateCard(MyobCard card, Boolean refreshCache)
        {
            try
            {
                MyobCommand command = new MyobCommand();
                // The cache is updated only when asked and when the command returns a result with
                // a positive CardRecordID; a null result or an ID of zero or below skips the
                // update.
                AddUpdateResult result = command.AddUpdateCard(card);
                if (refreshCache && result != null && result.CardRecordID > 0)
                    this.RefreshCardInCache(result.CardRecordID, card.CardType);
                return result;
            }
            catch (FaultException<AFMFault> ex)
            {
                ServerLogging.LogEvent("Failed to add/update the card provided in MYOB", ex);
                throw ex;
            }
            catch (UserException ex)
            {
                ServerLogging.LogEvent("Failed to add/update the card provided in MYOB", ex);
                throw new FaultException<AFMFault>(new AFMFault(ex.Message, true));
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to add/update the card provided in MYOB", ex);
                throw new Exception("Failed to add/update the card provided in MYOB", ex);
            }
        }

        /// <summary>
        /// Inserts a new sale for the card provided
        /// </summary>
        public int InsertSale(MyobSale sale)
        {
            MyobConnection cnnMyob = null;
            try
            {
                MyobCommand command = new MyobCommand();
                // The sale is written first; the customer card, its sales and its sale lines are
                // then re-read into the caches over one read-only connection so a client can read
                // the new sale back straight away. An error during that re-read still fails the
                // call, although the sale is already inserted.
                int recordID = command.InsertSale(sale);

                // Refresh the sales for the specified card so it can be read back
                cnnMyob = this.GetNewReadOnlyConnection();
                this.CustomerCards.UpdateCard(cnnMyob, sale.CardRecordID);
                this.Sales.UpdateSales(cnnMyob, sale.CardRecordID);
                this.SaleLines.UpdateSaleLines(cnnMyob, sale.CardRecordID);
                return recordID;
            }
            catch (FaultException<AFMFault> ex)
            {
                ServerLogging.LogEvent("Failed to insert sale details into MYOB", ex);
                throw ex;
            }
            catch (UserException ex)
            {
                ServerLogging.LogEvent("Failed to insert sale details into MYOB", ex);
                throw new FaultException<AFMFault>(new AFMFault(ex.Message, true));
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to insert sale details into MYOB", ex);
                throw new Exception("Failed to insert sale details into MYOB", ex);
            }
            finally
            {
                if (cnnMyob != null)
                    cnnMyob.Disconnect();
            }
        }

        /// <summary>
        /// Get the add / update batch details
        /// </summary>
        public AddUpdateBatchDetails GetAddUpdateBatchDetails()
        {
            try
            {
                // Batch settings live only in configuration through ConfigHelper, not in fields of
                // this service.
                AddUpdateBatchDetails details = new AddUpdateBatchDetails();
                details.LastRun = ConfigHelper.AddUpdateBatchLastRun;
                details.FieldName = ConfigHelper.AddUpdateBatchFieldName;
                details.FieldOperator = ConfigHelper.AddUpdateBatchFieldOperator;
                details.FieldValue = ConfigHelper.AddUpdateBatchFieldValue;

                return details;
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to get the details of the last add/update batch", ex);
                throw new Exception("Failed to get the details of the last add/update batch", ex);
            }
        }

        /// <summary>
        /// Sets the details of the add / update batch run
        /// </summary>
        public void SetAddUpdateBatchDetails(AddUpdateBatchDetails newDetails)
        {
            try
            {
                // A null newDetails throws here and reaches the catch, which logs it and wraps it
                // in a plain Exception.
                ConfigHelper.AddUpdateBatchLastRun = newDetails.LastRun;
                ConfigHelper.AddUpdateBatchFieldName = newDetails.FieldName;
                ConfigHelper.AddUpdateBatchFieldOperator = newDetails.FieldOperator;
                ConfigHelper.AddUpdateBatchFieldValue = newDetails.FieldValue;
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to set the details of the last add/update batch", ex);
                throw new Exception("Failed to set the details of the last add/update batch", ex);
            }
        }
   
        /// <summary>
        /// Finds the invoice number in MYOB and returns the invoice number and sale id
        /// </summary>
        public List<int> FindInvoiceNumber(string invoiceNumber, out string selectedInvoiceNumber, DateTime? fromDate, DateTime? toDate)
        {
            try
            {
                // Searches the cached sales; the cache fills selectedInvoiceNumber, and null dates
                // are passed through unchanged.
                return this.Sales.FindInvoiceNumber(invoiceNumber, out selectedInvoiceNumber, fromDate, toDate);
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to search for the invoice number in MYOB: " + invoiceNumber, ex);
                throw new Exception("Failed to search for the invoice number in MYOB: " + invoiceNumber, ex);
            }
        }

        /// <summary>
        /// Finds the item in MYOB based on the item description
        /// </summary>
        public List<int> FindItemDescription(string itemDescription, DateTime? fromDate, DateTime? toDate)
        {
            try
            {
                // Searches the cached sale lines, not MYOB directly.
                return this.SaleLines.FindItemDescription(itemDescription, fromDate, toDate);
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to search for the item description in MYOB: " + itemDescription, ex);
                throw new Exception("Failed to search for the item description in MYOB: " + itemDescription, ex);
            }
        }

        /// <summary>
        /// Finds the card in MYOB based on the outstanding balance value
        /// </summary>
        public List<int> FindCardsOutstanding(double value, DateTime? fromDate, DateTime? toDate)
        {
            try
            {
                // Searches the cached sales for the outstanding balance value within the optional
                // date range.
                return this.Sales.FindCardsOutstanding(value, fromDate, toDate);
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to search for the outstanding balance in MYOB: " + value, ex);
                throw new Exception("Failed to search for the outstanding balance in MYOB: " + value, ex);
            }
        }

        /// <summary>
        /// Finds the card in MYOB based on the total paid value
        /// </summary>
        public List<int> FindCardsTotalPaid(double value, DateTime? fromDate, DateTime? toDate)
        {
            try
            {
                return this.Sales.FindCardsTotalPaid(value, fromDate, toDate);
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to search for the total paid in MYOB: " + value, ex);
                throw new Exception("Failed to search for the total paid in MYOB: " + value, ex);
            }
        }

        #endregion

        #region Mapping functions

        /// <summary>
        /// Gets the mapping dictionary as an XML string
        /// </summary>
        public string GetMappingDictionaryXML()
        {
            try
            {
                return this.MappingDictionary.GetXML();
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to return the mapping dictionary XML", ex);
                throw new Exception("Failed to return the mapping dictionary XML", ex);
            }
        }

        /// <summary>
        /// Updates the mapping dictionary with the XML specified
        /// </summary>
        public void UpdateMappingDictionary(string mappingDictionaryXML)
        {
            try
            {
                // The shared dictionary is updated in memory first and then saved through a new
                // MappingManager; if saving fails, the in-memory mapping already holds the new
                // XML.
                this.MappingDictionary.LoadXML(mappingDictionaryXML);
                MappingManager manager = new MappingManager();
                manager.MappingDictionary = this.MappingDictionary;
                manager.Save();
            }
            catch (System.Exception ex)
            {
                ServerLogging.LogEvent("Failed to update the mapping dictionary", ex);
                throw new Exception("Failed to update the mapping dictionary", ex);
            }
        }

        #endregion

        #region Registration management functions

        /// <summary>
        /// Gets a list of the current registrations
        /// </summary>
        public List<AFMRegistration> GetCurrentRegistrations()
        {
            // ToList copies the collection into a new list, so callers cannot add to or remove
            // from Registrations through it; the registration objects inside are the same ones.
            return this.Registrations.ToList();
        }

        /// <summary>
        /// Re-activates the trial password from the config xml setting - only required for the Server Administrator
        /// </summary>
        public void ActivateTrialFromConfig()
        {
            // Reloads only the trial; licences and user permissions keep the values from the last
            // Initialise.
            this.TrialActivation = AFMRegistration.LoadTrialFromXML(ConfigHelper.TrialLicense);
        }

        /// <summary>
        /// Adds a registration
        /// </summary>
        public void AddRegistration(AFMRegistration registration)
        {
            // Unlock codes are compared ignoring case; a registration whose code already exists is
            // ignored without error and nothing is saved.
            Boolean exists = this.Registrations.Where(reg => reg.UnlockCode.Equals(registration.UnlockCode, StringComparison.CurrentCultureIgnoreCase)).Any();
            if (!exists)
            {
                this.Registrations.Add(registration);
                ConfigHelper.Registrations = this.Registrations.GetXML();
            }
        }

        /// <summary>
        /// Renews an existing registration with a new one
        /// </summary>
        public void RenewRegistration(AFMRegistration existingRegistration, AFMRegistration registration)
        {
            // Find the existing registration
            AFMRegistration existing = this.Registrations.Where(reg => reg.UnlockCode.Equals(existingRegistration.UnlockCode, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
            // Codes match ignoring case. If no registration has the old code, the new one is still
            // added, and no check is made for a registration already holding the new code.
            if (existing != null)
                this.Registrations.Remove(existing);

            // Add the new one
            this.Registrations.Add(registration);
            // The registrations are saved to configuration on every call.
            ConfigHelper.Registrations = this.Registrations.GetXML();
        }

        #endregion
    }
}
