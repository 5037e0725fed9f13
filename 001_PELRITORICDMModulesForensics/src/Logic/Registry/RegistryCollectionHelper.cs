/*
 * Collects forensic data from the Windows registry: USB storage devices, per-user Office
 * recent-file lists, and run and typed-path history. It does this by turning registry paths into
 * requests that RegistryHelper.GetRegistryResponse answers in batches. Every collection goes
 * through GetResults, which first builds a tree of RegistryKeyNode objects from the paths and
 * expands each '*' segment by listing the parent key's subkeys. It then asks, in one batch, for
 * the subkey names and value names of every fully expanded key, and in a second batch for each
 * value found. Answers are kept in a dictionary keyed by the request objects, and a last walk of
 * the tree flattens them into RegistryKeyResult rows. USB devices are then assembled by matching
 * serials across the USBSTOR, USB and portable-device keys and a setupapi log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Reflection;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using CALSAVO;
using CALSAVO.RemoteAgent.Common.Utils;
using CALSAVO.RemoteAgent.Common.Utils.Arrays;
using CALSAVO.RemoteAgent.Common;
using CALSAVO.RemoteAgent.Common.Messages;
using CALSAVO.RemoteAgent.Common.Logger;

using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.Registry;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests.Registry;

namespace PELRITOR.ICDM.Modules.Forensics.Logic.Registry
{
    /// <summary>
    /// Keeps no mutable state, since the fields are read-only paths and patterns. Each public
    /// method builds its own timeout token, request tree and response cache.
    /// </summary>
    public static class RegistryCollectionHelper
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Matches a literal backslash followed by 1 and then either a whitespace character or the
        /// end of the text. The run-history cleanup deletes it, so a value "cmd\1" becomes "cmd".
        /// </summary>
        private static readonly Regex s_regex = new Regex(@"\\1(\s|$)");
        /// <summary>
        /// Suffixes appended to each HKEY_USERS subkey name, hence the leading backslash. None
        /// contains a wildcard, so each becomes one node that is queried directly.
        /// </summary>
        private static readonly IEnumerable<string> s_mruSubKeysUser = new[]
                
        {                 
            @"\Software\Microsoft\Windows\CurrentVersion\Explorer\RunMRU",
            @"\Software\Microsoft\Windows\CurrentVersion\Explorer\TypedPaths",
            @"\Software\Microsoft\Internet Explorer\TypedURLs"
        };
        /// <summary>
        /// The two '*' segments are expanded one at a time: first the subkeys of Office ending in
        /// '.0', then every subkey beneath that one. Only after both expansions is File MRU
        /// queried.
        /// </summary>
        private static readonly IEnumerable<string> s_recentOfficeSubKeysUser = new[]
        {
            @"\Software\Microsoft\Office\*.0\*\File MRU"
        };
        /// <summary>
        /// The trailing '*' makes GetSubKeys list every class key under USBSTOR. Each of those is
        /// then queried for its subkey names and value names.
        /// </summary>
        private static readonly string[] s_allUSBSTORRegResultsKey = new[]
        {
            @"SYSTEM\CurrentControlSet\Enum\USBSTOR\*"
        };
        /// <summary>
        /// Expanded like the USBSTOR path. The resulting rows carry the VID/PID key path in Key and
        /// each instance subkey name in Data, and the USB lookup indexes them by Data.
        /// </summary>
        private static readonly string[] s_allKeysAndValuesUSBKey = new[]
        {
            @"SYSTEM\CurrentControlSet\Enum\USB\*"
        };
        /// <summary>
        /// Expanded to every device key under Windows Portable Devices, so that GetDeviceName can
        /// search their FriendlyName values for a serial.
        /// </summary>
        private static readonly string[] s_friendlyNameKey = new[]
        {
            @"SOFTWARE\Microsoft\Windows Portable Devices\Devices\*"
        };
      
        /// <summary>
        /// {0} takes a full USBSTOR class key name such as Disk&amp;Ven_A&amp;Prod_B&amp;Rev_1.0.
        /// The trailing '*' expands to that key's instance subkeys so their values are read.
        /// </summary>
        private static readonly String s_allKeysAndValuesUSBSTOR = @"SYSTEM\CurrentControlSet\Enum\USBSTOR\{0}\*";
        /// <summary>
        /// The same class key without the wildcard, so the key itself is queried and its instance
        /// subkey names come back as rows.
        /// </summary>
        private static readonly String s_deviceValueUSBSTOR = @"SYSTEM\CurrentControlSet\Enum\USBSTOR\{0}";
        // Key names are matched without case, as the registry keeps them (Mono lists them in
        // lower case).
        private static readonly Regex s_USBSTORRegex = 
            new Regex(@"Disk&Ven_([^&]+)?&Prod_([^&]+)?&Rev_([^&]+)?", RegexOptions.IgnoreCase); 
        //example: USB\VID_0781&PID_5567\4C530001210620114241
        private static readonly Regex s_vIDpID_Regex =
            new Regex(@"VID_([^&]+)?&PID_([^&]+)?", RegexOptions.IgnoreCase);


        /// <summary>
        /// Builds one UsbDevice per USBSTOR row whose key path names a
        /// Disk&amp;Ven_&amp;Prod_&amp;Rev_ class key. It then fills in names, VID/PID and first
        /// connection time from the other sources. Any exception discards the devices gathered so
        /// far and returns an empty list.
        /// </summary>
        public static IEnumerable<UsbDevice> GetUsbDeviceCollection(RegistryKeyCollectionTaskRequest request, IEnumerable<String> setupApiFile)
        {
            s_log.InfoFormat("Get USB Devices");
            var usbDevices = new List<UsbDevice>();
            try
            {
                var timeout = request.TimeOutSeconds;
                // The same token goes to every GetResults call below, including the per-device
                // calls in the loop. Once it reports cancellation, each later lookup returns an
                // empty list and the fields it feeds stay empty instead of failing.
                var timeoutCancellationToken = new TimeoutCancellationTokenSource(TimeSpan.FromSeconds(timeout));

                //usb all registry values                
                var allUSBSTORRegValues = GetResults(timeoutCancellationToken, new RegistryKeyCollectionTaskRequest { Hive = (int)RegistryHive.LocalMachine, RegistryKeyPaths = s_allUSBSTORRegResultsKey, OperationType = OperationType.Other });
                // Without USBSTOR rows no device can be built, so the other keys are not read at
                // all.
                if (!allUSBSTORRegValues.Any())
                {
                    s_log.Error("failed getting USBSTOR. exiting");
                    return usbDevices;
                }
                var friendlyNameRegValues = GetResults(timeoutCancellationToken, new RegistryKeyCollectionTaskRequest { Hive = (int)RegistryHive.LocalMachine, RegistryKeyPaths = s_friendlyNameKey, OperationType = OperationType.Other });
                var allKeysAndValuesUSBKeyValues = GetResults(timeoutCancellationToken, new RegistryKeyCollectionTaskRequest { Hive = (int)RegistryHive.LocalMachine, RegistryKeyPaths = s_allKeysAndValuesUSBKey, OperationType = OperationType.Other });
                // Indexes the USB rows by Data, which for a VID/PID key's subkey rows is the
                // instance serial. A stripped serial can then be looked up directly to reach its
                // VID/PID key path.
                var getAllkeysUsb = ArrayHelper.ToDictionaryExtraSafe(allKeysAndValuesUSBKeyValues, t => t.Data);
                foreach (var regValue in allUSBSTORRegValues)
                {
                    // Key is the class key path, e.g. ...\USBSTOR\Disk&Ven_A&Prod_B&Rev_1.0. Group
                    // 0 gets the whole Disk&... name and groups 1 to 3 give Vendor A, Product B
                    // and Version 1.0. An optional group that matched nothing reads as an empty
                    // string.
                    var match = s_USBSTORRegex.Match(regValue.Key);
                    if (match.Success)
                    {
                        // Replace removes every '&0', not only a trailing one, so the instance
                        // name 4C530001210620114241&0 becomes 4C530001210620114241.
                        var usbDevice = new UsbDevice
                        {
                            USBSTOR_FullName = match.Groups[0].Value,
                            Vendor = match.Groups[1].Value,
                            Product = match.Groups[2].Value,
                            Version = match.Groups[3].Value
                        };
                        
                        //Get UsbDevice Serial: each result is one instance subkey of the device key,
                        //named after its serial
                        usbDevice.Serial = regValue.Data.Replace("&0", "");

                        //get all Friendly Name values
                        var serial = usbDevice.USBSTOR_FullName;
                        // The local named serial holds the class key name, so this path targets
                        // every instance under the device class. DriveName is taken from the first
                        // FriendlyName row among all of them, and stays empty when there is none.
                        var deviceKey = new[]                        
                        {
                            String.Format(s_allKeysAndValuesUSBSTOR, serial)
                        };
                        
                        // Runs a whole GetResults pass for each device, so each device costs
                        // further registry batches against the shared timeout.
                        var getAllkeysUSBSTOR = GetResults(timeoutCancellationToken, new RegistryKeyCollectionTaskRequest { Hive = (int)RegistryHive.LocalMachine, RegistryKeyPaths = deviceKey, OperationType = OperationType.Other });
                        var FriendlyNameResult = getAllkeysUSBSTOR.FirstOrDefault(t => t.Data == "FriendlyName");

                        // DeviceName comes from the portable-device rows, DriveName from the
                        // USBSTOR instance values and FirstConnectionTime from the log. Each falls
                        // back to an empty string.
                        usbDevice.DeviceName = GetDeviceName(friendlyNameRegValues, usbDevice.Serial);
                        usbDevice.DriveName = FriendlyNameResult != null ? FriendlyNameResult.Value : string.Empty;
                        // A null setupApiFile throws inside SearchFirstConnection whenever the
                        // serial is non-empty, and the outer catch then ends the whole collection
                        // with an empty list.
                        usbDevice.FirstConnectionTime = SearchFirstConnection(setupApiFile, usbDevice.Serial);

                        //VID and PID
                        //example: USB\VID_0781&PID_5567\4C530001210620114241
                        RegistryKeyResult VID_PID_result;
                        // Looks up the USB row whose Data is this stripped serial. Without a hit,
                        // VID and PID are left unset.
                        if (getAllkeysUsb.TryGetValue(usbDevice.Serial, out VID_PID_result))
                        {
                            // For a Key ending in USB\VID_0781&PID_5567 this gives VID 0781 and
                            // PID 5567. If the pattern does not match, both groups read as empty
                            // strings.
                            var match2 = s_vIDpID_Regex.Match(VID_PID_result.Key);
                            usbDevice.VID = match2.Groups[1].Value;
                            usbDevice.PID = match2.Groups[2].Value;
                        }
                        usbDevices.Add(usbDevice);
                    }
                }
                s_log.InfoFormat("Finished Get USB Devices");
                return usbDevices;
            }
            catch (Exception ex)
            {
                s_log.Error("Error on Get USB Devices", ex);
                return new List<UsbDevice>();
            }
        }

        /// <summary>
        /// https://forensicswiki.org/wiki/Windows_Registry
        /// </summary>        
        //return RegistryKeyResult MRU Values
        public static IEnumerable<RegistryKeyResult> GetOfficeHistoryRegistryKeyCollection(RegistryKeyCollectionTaskRequest request)
        {
            // Pairs every HKEY_USERS subkey with the Office File MRU pattern. It returns one row
            // per value name and per subkey name under each matching File MRU key, all with
            // OperationType Other, and returns an empty list on error.
            try
            {
                s_log.Info("Start GetOfficeHistoryRegistryKeyCollection");
                var timeout = request.TimeOutSeconds;
                var timeoutCancellationToken = new TimeoutCancellationTokenSource(TimeSpan.FromSeconds(timeout));

                // A null listing ends the call with an empty list. An empty listing produces no
                // paths and likewise no rows.
                var subkeyNames = GetAllSubKeys();
                if (subkeyNames == null) { return new List<RegistryKeyResult>(); }
                var recent_office = new List<string>();
                foreach (var subKey in subkeyNames)
                {
                    foreach (var recentOffice in s_recentOfficeSubKeysUser)
                    {
                        // For a user subkey U this gives U\Software\Microsoft\Office\*.0\*\File
                        // MRU. GetSubKeys expands it first at '*.0' to U\...\Office\N.0\*\File
                        // MRU, then at '*' to U\...\Office\N.0\A\File MRU for each subkey A.
                        recent_office.Add(subKey + recentOffice);
                    }
                }

                var getRecentOfficeKeys = GetOfficeAnalysisResults(timeoutCancellationToken, recent_office);
                s_log.Info("Finished GetOfficeHistoryRegistryKeyCollection");
                return getRecentOfficeKeys;
            }
            catch (Exception ex)
            {
                s_log.Error("GetOfficeHistoryRegistryKeyCollection error", ex);
            }

            return new List<RegistryKeyResult>();
        }
        /// <summary>
        /// Uses the same per-user scheme as the Office history, but with the three fixed RunMRU,
        /// TypedPaths and TypedURLs paths and OperationType MRU. The rows are cleaned up before
        /// they are returned.
        /// </summary>
        public static IEnumerable<RegistryKeyResult> GetRunKeyHistoryCollection(RegistryKeyCollectionTaskRequest request)
        {
            try
            {
                s_log.Info("Start GetRunKeyHistoryCollection");
                var timeout = request.TimeOutSeconds;
                var timeoutCancellationToken = new TimeoutCancellationTokenSource(TimeSpan.FromSeconds(timeout));

                var subkeyNames = GetAllSubKeys();
                if (subkeyNames == null) { return new List<RegistryKeyResult>(); }
                var mruList = new List<string>();
                foreach (var subKey in subkeyNames)
                {
                    foreach (var mruSubKeyUser in s_mruSubKeysUser)
                    {
                        // Produces three full paths per user subkey, none of which needs wildcard
                        // expansion.
                        mruList.Add(subKey + mruSubKeyUser);
                    }
                }

                IEnumerable<RegistryKeyResult> getMruKeys = GetMruAnalysisResults(timeoutCancellationToken, mruList);
                // MRUList holds the ordering of the other values rather than an entry, so its row
                // is dropped. The filter is lazy and runs over the list GetResults built.
                getMruKeys = getMruKeys.Where(t => t.Data != "MRUList");
                // Edits the row objects in place, so the returned query, which rereads the same
                // objects, carries the cleaned text. Subkey rows keep their value '0', and rows
                // with a null value are skipped.
                foreach (var it in getMruKeys.Where(t => t.Value != null)) { it.Value = s_regex.Replace(it.Value, string.Empty).Trim(' '); }
                s_log.Info("Finished GetRunKeyHistoryCollection");
                return getMruKeys;
            }
            catch (Exception ex)
            {
                s_log.Error("GetRunKeyHistoryCollection error", ex);
            }

            return new List<RegistryKeyResult>();
        }
        /// <summary>
        /// Reads the given full paths from HKEY_USERS. The MRU operation type is only copied onto
        /// each row and does not change how keys are read.
        /// </summary>
        private static IEnumerable<RegistryKeyResult> GetMruAnalysisResults(ICancellationToken cancel, IEnumerable<String> mruKeys)
        {
            s_log.InfoFormat("Start MRU Analysis");
            var registryKeyCollectionTaskRequest = new RegistryKeyCollectionTaskRequest { Hive = (int)RegistryHive.Users, RegistryKeyPaths = mruKeys, OperationType = OperationType.MRU };
            var results = GetResults(cancel, registryKeyCollectionTaskRequest);
            s_log.InfoFormat("Finished MRU Analysis");
            return results;
        }

        /// <summary>
        /// Passes the caller's own hive, paths and operation type through GetResults, with a fresh
        /// token built from its TimeOutSeconds.
        /// </summary>
        public static IEnumerable<RegistryKeyResult> GetRegistryCollection(RegistryKeyCollectionTaskRequest request)
        {
            var cancel = new TimeoutCancellationTokenSource(TimeSpan.FromSeconds(request.TimeOutSeconds));
            return GetResults(cancel, request);
        }
        /// <summary>
        /// Scans setupapi log lines. It finds the first line that mentions the serial, then the
        /// first "Boot Session" or "Section start" line at or after it, and returns the time from
        /// that line. It returns empty if the serial is empty or either line is missing.
        /// </summary>
        private static string SearchFirstConnection(IEnumerable<string> allLines, string serial)
        {
            if (string.IsNullOrEmpty(serial)) { return string.Empty; }
            // The filter is lazy and runs again for each GetFirstIndex call and for ElementAt, so
            // both indexes are positions in this filtered sequence, not in the file. The serial
            // match ignores case, while the two section markers are matched with case.
            var filteredByConnecting = allLines.Where(t => t.IndexOf(serial, StringComparison.OrdinalIgnoreCase) >= 0 || t.Contains("Boot Session") || t.Contains("Section start"));
            var index_serial = GetFirstIndex(filteredByConnecting, t => t.IndexOf(serial, StringComparison.OrdinalIgnoreCase) >= 0);
            if (index_serial == -1) { return string.Empty; }
            // The search starts at index_serial itself, so the serial line counts if it also
            // carries a marker.
            var index_timeDrive = GetFirstIndex(filteredByConnecting, t => t.Contains("Boot Session") || t.Contains("Section start"), index_serial);
            if (index_timeDrive == -1) { return string.Empty; }
            var time = filteredByConnecting.ElementAt(index_timeDrive);
            // Captures the run of digits, slashes, spaces and colons that follows a whitespace
            // character and ends just before a fractional part. A line ending in ' 10:11:12.345'
            // gives '10:11:12', and with no match the group is an empty string.
            var regex_timeDrive = new Regex(@"\s([0-9/\s:]+)\.[0-9]+");
            var connection_time = regex_timeDrive.Match(time).Groups[1].ToString();
            return connection_time;
        }
        /// <summary>
        /// Copies the sequence to an array on every call, then scans from startIndex. A startIndex
        /// at or past the end returns -1.
        /// </summary>
        private static int GetFirstIndex<T>(IEnumerable<T> array, Func<T, bool> match, int startIndex = 0)
        {
            var arr = array.ToArray();
            for (int i = startIndex; i < arr.Length; i++)
            {
                var item = arr[i];
                if (match(item))
                {
                    return i;
                }
            }
            //not found
            return -1;
        }            
        private static string GetDeviceName(IEnumerable<RegistryKeyResult> friendlyNameRegValues, string serial)
        {
            // The Windows Portable Devices key names contain the serial, so a substring match is
            // used. The first FriendlyName found is used; an empty serial matches none.
            if (string.IsNullOrEmpty(serial)) { return string.Empty; }
            // Both comparisons are exact and case-sensitive, so the serial must appear in the key
            // path with the same letters.
            var res = friendlyNameRegValues.FirstOrDefault(t => t.Data == "FriendlyName" && t.Key.Contains(serial));
            if (res == null)
            {
                return string.Empty;
            }
            return res.Value;
        }
        /// <summary>
        /// Queries the class key itself, whose subkey rows carry instance names in Data. The loop
        /// keeps the last row's Data with every '&amp;0' removed, and the result is empty when
        /// there are no rows.
        /// </summary>
        private static string GetSerialForUSBDevice(ICancellationToken cancel, string deviceKeyUSBSTOR)
        {
            string data = string.Empty;
            var deviceKeys = new[]
            {
                String.Format(s_deviceValueUSBSTOR, deviceKeyUSBSTOR)                
            };
            var keyResult = GetResults(cancel, new RegistryKeyCollectionTaskRequest { Hive = (int)RegistryHive.LocalMachine, RegistryKeyPaths = deviceKeys, OperationType = OperationType.Other });
            foreach (var res in keyResult)
            {
                data = res.Data.Replace("&0","");
            }
            return data;

        }
        /// <summary>
        /// Reads the expanded Office paths from HKEY_USERS with OperationType Other.
        /// </summary>
        private static IEnumerable<RegistryKeyResult> GetOfficeAnalysisResults(ICancellationToken cancel, IEnumerable<String> recentOffice)
        {
            s_log.InfoFormat("Start Office Analysis");
            var registryKeyCollectionTaskRequest = new RegistryKeyCollectionTaskRequest { Hive = (int)RegistryHive.Users, RegistryKeyPaths = recentOffice, OperationType = OperationType.Other };
            var results = GetResults(cancel, registryKeyCollectionTaskRequest);
            s_log.InfoFormat("Finished Office Analysis");
            return results;

        }

        /// <summary>
        /// Lists the top-level subkeys of HKEY_USERS through a single QuerySubKeys request on a
        /// base key that has only its hive set.
        /// </summary>
        private static string[] GetAllSubKeys()
        {
            var baseKey = CreateBaseKey(RegistryHive.Users);
            return GetSubKeyNames(baseKey);
        }

        /// <summary>
        /// Runs a fixed sequence: build the tree, gather name requests, fetch them, derive one
        /// value request per value name found, fetch those, then flatten. Each step depends on the
        /// cache entries of the step before it. Cancellation before the last step returns an empty
        /// list, and during the last step a partial one. Exceptions are logged, and whatever rows
        /// exist are returned.
        /// </summary>
        private static IEnumerable<RegistryKeyResult> GetResults(ICancellationToken cancel, RegistryKeyCollectionTaskRequest request)
        {
            var results = new List<RegistryKeyResult>();

            try
            {
                if (cancel.IsCanceled)
                {
                    //return empty
                    return results;
                }

                // Build the Registry tree according to the current data

                var registryTree = GetRegistryTree(cancel, request);

                if (cancel.IsCanceled)
                {
                    //return empty
                    return results;
                }

                // Fill the Registry tree with the relevant requests for data by tag name
                var dataRequests = new HashSet<RegistryRequestInfo>();
                // Only wildcard-free nodes carry requests. The HashSet merges requests that
                // compare equal, so each is sent once.
                FillRegistryTreeRemoteRequestsRecursive(cancel, registryTree, dataRequests);

                if (cancel.IsCanceled)
                {
                    //return empty
                    return results;
                }

                // Maps each request to its response. Later lookups must use request objects that
                // compare equal to the ones stored here.
                var registryCache = new Dictionary<RegistryRequestInfo, RegistryRequestInfo>();
                FillRegistryData(dataRequests, registryCache);

                if (cancel.IsCanceled)
                {
                    //return empty
                    return results;
                }

                // Create the value requests
                var valueRequests = new HashSet<RegistryRequestInfo>();
                // Needs the value-name responses already in the cache. It also records each value
                // request on its node for the final walk.
                FillValueRequestsRecursive(cancel, registryTree, registryCache, valueRequests);

                if (cancel.IsCanceled)
                {
                    //return empty
                    return results;
                }

                // Fill the remote agent with the relevant requests for values
                FillRegistryData(valueRequests, registryCache);

                if (cancel.IsCanceled)
                {
                    //return empty
                    return results;
                }

                // Walks the tree depth-first. For each node, its value rows come before its subkey
                // rows.
                FillResultsRecursive(cancel, request.OperationType, registryTree, registryCache, results);
            }
            catch (Exception ex)
            {
                s_log.Error("Get Results error", ex);
            }
            return results;
        }

        /// <summary>
        /// Adds one row per cached subkey name, with Key set to the node's full path, Data the
        /// subkey name and Value fixed at '0'. A node with no cached answer adds nothing.
        /// </summary>
        private static void FillSubKeyNamesResultsCurrentNode(OperationType operationType, RegistryKeyNode registryNode, Dictionary<RegistryRequestInfo, RegistryRequestInfo> registryCache, List<RegistryKeyResult> results)
        {
            try
            {
                if (registryNode.GetSubKeyNames != null && registryCache.ContainsKey(registryNode.GetSubKeyNames))
                {
                    var cachedItem = registryCache[registryNode.GetSubKeyNames];
                    if (cachedItem != null && cachedItem.SubKeyNames != null)
                    {
                        foreach (var value in cachedItem.SubKeyNames)
                        {
                            var runKeyhistory = new RegistryKeyResult();
                            runKeyhistory.OperationType = operationType;
                            runKeyhistory.Key = registryNode.RegistryKey.RegPath;
                            runKeyhistory.Data = value;
                            runKeyhistory.Value = "0";
                            results.Add(runKeyhistory);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                s_log.Error("FillSubKeyNamesResultsCurrentNode", ex);
            }

        }
        /// <summary>
        /// The root node wraps the bare hive key and has no requests, so it adds no rows itself.
        /// Cancellation stops the walk and keeps the rows gathered so far.
        /// </summary>
        private static void FillResultsRecursive(ICancellationToken cancel, OperationType operationType, RegistryKeyNode registryNode, Dictionary<RegistryRequestInfo, RegistryRequestInfo> registryCache, List<RegistryKeyResult> results)
        {
            if (registryNode == null)
            {
                return;
            }

            //set CancellationToken
            if (cancel.IsCanceled)
            {
                return;
            }
            if (registryNode.RegistryKey != null)
            {
                FillValueNamesResultsCurrentNode(operationType, registryNode, registryCache, results);
                FillSubKeyNamesResultsCurrentNode(operationType, registryNode, registryCache, results);
            }

            if (registryNode.SubKeys == null)
            {
                return;
            }

            if (registryNode.SubKeys.Count <= 0)
            {
                return;
            }

            foreach (var subKey in registryNode.SubKeys)
            {
                FillResultsRecursive(cancel, operationType, subKey, registryCache, results);
            }
        }
        /// <summary>
        /// Adds one row per cached value name. Value and DateModified are filled only when the node
        /// recorded a value request for that name and its answer is in the cache, so a failed
        /// second batch still yields name-only rows.
        /// </summary>
        private static void FillValueNamesResultsCurrentNode(OperationType operationType, RegistryKeyNode registryNode, Dictionary<RegistryRequestInfo, RegistryRequestInfo> registryCache, List<RegistryKeyResult> results)
        {
            try
            {
                if (registryNode.GetValueNames != null && registryCache.ContainsKey(registryNode.GetValueNames))
                {

                    var cachedItem = registryCache[registryNode.GetValueNames];
                    if (cachedItem != null && cachedItem.ValueNames != null)
                    {
                        foreach (var value in cachedItem.ValueNames)
                        {
                            var runKeyhistory = new RegistryKeyResult();
                            runKeyhistory.OperationType = operationType;
                            runKeyhistory.Key = registryNode.RegistryKey.RegPath;
                            runKeyhistory.Data = value;
                            if (registryNode.GetValueByProperty != null && registryNode.GetValueByProperty.ContainsKey(value))
                            {
                                var getValueCachedItemKey = registryNode.GetValueByProperty[value];
                                if (registryCache.ContainsKey(getValueCachedItemKey))
                                {
                                    var getValueCachedItem = registryCache[getValueCachedItemKey];
                                    if (getValueCachedItem != null)
                                    {
                                        runKeyhistory.DateModified = getValueCachedItem.DateModified;
                                        runKeyhistory.Value = GetValue(getValueCachedItem.Value);
                                    }
                                }
                            }
                            results.Add(runKeyhistory);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                s_log.Error("FillValueNamesResultsCurrentNode", ex);
            }

        }

        /// <summary>
        /// A string[] is joined with commas, so {"a", "b"} gives "a,b". Null gives an empty string,
        /// and anything else its ToString text.
        /// </summary>
        private static string GetValue(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            if (value.GetType() == typeof(string[]))
            {
                return string.Join(",", (string[])value);
            }

            return value.ToString();
        }
        /// <summary>
        /// Recursively builds the value requests based on a list of property results
        /// </summary>
        /// <param name="cancel"></param>
        /// <param name="registryNode"></param>
        /// <param name="registryData"></param>
        /// <param name="valueRequests"></param>
        private static void FillValueRequestsRecursive(ICancellationToken cancel, RegistryKeyNode registryNode, Dictionary<RegistryRequestInfo, RegistryRequestInfo> registryData, HashSet<RegistryRequestInfo> valueRequests)
        {
            if (registryNode == null)
            {
                return;
            }

            //set CancellationToken
            if (cancel.IsCanceled)
            {
                return;
            }

            // A node whose value-name request has no cached answer is skipped here, as is a
            // wildcard node, which has no request. Their children are still visited.
            if (registryNode.GetValueNames != null && registryData.ContainsKey(registryNode.GetValueNames))
            {
                var valueNames = registryData[registryNode.GetValueNames];

                if (valueNames != null)
                {
                    // Do not delete Check if value exists! (issue - relative path)
                    if (valueNames.IsKeyExists && valueNames.ValueNames != null)
                    {
                        foreach (var valueName in valueNames.ValueNames)
                        {
                            var valueRequest = GetValueRequestInfo(registryNode.RegistryKey, valueName);
                            valueRequests.Add(valueRequest);
                            // GetValueByProperty maps the value name to its request so
                            // FillValueNamesResultsCurrentNode can find the answer. Add throws on
                            // a name already present, so a tree passes through here only once.
                            registryNode.GetValueByProperty.Add(valueName, valueRequest);
                        }
                    }
                }
            }
            if (registryNode.SubKeys == null)
            {
                return;
            }

            if (registryNode.SubKeys.Count <= 0)
            {
                return;
            }

            foreach (var subKey in registryNode.SubKeys)
            {
                FillValueRequestsRecursive(cancel, subKey, registryData, valueRequests);
            }            
        }

        /// <summary>
        /// Builds a QueryValueAsString request for one value name, using the key's hive, path and
        /// rights; null input gives null. The cast holds for the keys built in this class, which
        /// are all RegistryKeyWrapper instances.
        /// </summary>
        private static RegistryRequestInfo GetValueRequestInfo(IRegistryKey regKey, string property)
        {
            if (property == null) { return null; }
            if (regKey == null) { return null; }

            var registryKeyWrapper = (RegistryKeyWrapper)regKey;           

            var regRequest = new RegistryRequestInfo
            {
                Command = RegistryCommandsEnum.QueryValueAsString,
                IsValueAsString = true,
                Hive = registryKeyWrapper.Hive,
                Path = registryKeyWrapper.RegPath,
                Rights = registryKeyWrapper.Rights,
                ValueProperty = property
            };

            return regRequest;
        }

        /// <summary>
        /// Sends all the requests in one RegistryRequest and stores each answered request in the
        /// cache. A null result, an error flag or a null response list leave the cache unchanged. A
        /// count mismatch is only logged, and requests without an answer are skipped.
        /// </summary>
        private static void FillRegistryData(HashSet<RegistryRequestInfo> registryRequests, Dictionary<RegistryRequestInfo, RegistryRequestInfo> registryCache)
        {
            if (registryRequests == null)
            {
                return;
            }

            var request = new RegistryRequest();
            foreach (var r in registryRequests)
            {
                request.AddRegistryRequestSafe(r);
            }

            if (!request.RegistryRequests.Any())
            {
                return;
            }

            var result = RegistryHelper.GetRegistryResponse(request, 50);

            if (result == null)
            {
                return;
            }

            if (result.OnError)
            {
                return;
            }

            if (result.RegistryResponses == null)
            {
                return;
            }

            var registryResponseDictionary = result.GetResponseAsDictionary();

            if (registryResponseDictionary.Count != registryRequests.Count)
            {
                s_log.ErrorFormat("RegistryResponses[{0}] != registryRequests[{1}]", registryResponseDictionary.Count, registryRequests.Count);
            }

            foreach (var registryRequest in registryRequests)
            {
                try
                {
                    if (!registryResponseDictionary.ContainsKey(registryRequest))
                    {
                        s_log.DebugFormat("CouldNotGetRegistryData::registryRequest[{0}]", registryRequest);
                        continue;
                    }

                    var registryResponse = registryResponseDictionary[registryRequest];

                    // Dictionary.Add throws for a request that is already cached. The catch logs
                    // it, and the earlier answer stays in the cache.
                    registryCache.Add(registryRequest, registryResponse);
                }
                catch (Exception ex)
                {
                    s_log.Error(string.Format("[{0}]", registryRequest), ex);
                }
            }
        }
        /// <summary>
        /// Collects the subkey-name and value-name requests of every node. Each level has its own
        /// try, so a failure in one branch is logged and its siblings are still visited.
        /// </summary>
        private static void FillRegistryTreeRemoteRequestsRecursive(ICancellationToken cancel, RegistryKeyNode registryTree, HashSet<RegistryRequestInfo> requests)
        {
            try
            {
                if (registryTree == null)
                {
                    return;
                }

                //set CancellationToken
                if (cancel.IsCanceled)
                {
                    return;
                }
                if (registryTree.GetSubKeyNames != null)
                {
                    requests.Add(registryTree.GetSubKeyNames);
                }
                if (registryTree.GetValueNames != null)
                {
                    requests.Add(registryTree.GetValueNames);
                }
                if (registryTree.SubKeys == null)
                {
                    return;
                }
                if (registryTree.SubKeys.Count <= 0)
                {
                    return;
                }
                foreach (var subKey in registryTree.SubKeys)
                {
                    FillRegistryTreeRemoteRequestsRecursive(cancel, subKey, requests);
                }
            }
            catch (Exception ex)
            {
                s_log.Error("GetRegistryTreeRemoteRequests", ex);
            }
        }        
        private static RegistryKeyNode GetRegistryTree(ICancellationToken cancellationToken, RegistryKeyCollectionTaskRequest request)
        {
            // Casts the stored hive number back to RegistryHive and starts the tree at that hive's
            // root.
            return GetRegistryTree(cancellationToken, (RegistryHive)request.Hive, request.RegistryKeyPaths);
        }
        /// <summary>
        /// Only Hive is set here; paths are attached later by OpenSubKey.
        /// </summary>
        private static IRegistryKey CreateBaseKey(RegistryHive hive)
        {
            return new RegistryKeyWrapper { Hive = (int)hive };
        }        
        /// <summary>
        /// Returns the root even when building threw part way, so later stages work on the partial
        /// tree. The root is null only when the root node itself could not be created.
        /// </summary>
        private static RegistryKeyNode GetRegistryTree(ICancellationToken cancellationToken, RegistryHive hive, IEnumerable<String> registryKeyPaths)
        {

            RegistryKeyNode rootNode = null;
            try
            {
                rootNode = new RegistryKeyNode(CreateBaseKey(hive));
                BuildRegistryTreeRecursive(cancellationToken, rootNode, registryKeyPaths);
            }
            catch (Exception ex)
            {
                s_log.Error("GetRegistryTree", ex);
            }
            return rootNode;
        }
        /// <summary>
        /// Every name in subKeyNames is a full path from the hive root, because OpenSubKey replaces
        /// RegPath instead of appending to it. A null list throws, and GetRegistryTree catches it.
        /// </summary>
        private static void BuildRegistryTreeRecursive(ICancellationToken cancel, RegistryKeyNode node, IEnumerable<String> subKeyNames)
        {
            if (node == null)
            {
                return;
            }

            //set CancellationToken
            if (cancel.IsCanceled)
            {
                return;
            }

            foreach (var subKeyName in subKeyNames)
            {
                if (cancel.IsCanceled)
                {
                    // Return partial results
                    return;
                }

                // Creates the node without reading the registry. The key is only read later,
                // through the batched requests.
                var currentNode = new RegistryKeyNode(OpenSubKey(node.RegistryKey, subKeyName, RegistryRights.ExecuteKey));
                var wildCard = subKeyName.Contains("*");


                // The node is added before expansion, so a wildcard node stays in the tree even
                // when nothing matches, and it contributes no rows.
                node.SubKeys.Add(currentNode);
                if (wildCard)
                {
                    // Expands only the first '*'. Returned paths that still hold a '*' are
                    // expanded in the recursive call, one segment per level.
                    var subKeyNamesList = GetSubKeys(currentNode, subKeyName);
                    if (subKeyNamesList != null && subKeyNamesList.Count > 0)
                    {
                        BuildRegistryTreeRecursive(cancel, currentNode, subKeyNamesList);
                    }
                }
                else
                {
                    //if not on Wildcard (only relative path are with wildcard)
                    currentNode.GetSubKeyNames = GetSubKeyNamesRequestInfo(currentNode.RegistryKey);
                    currentNode.GetValueNames = GetValueNamesRequestInfo(currentNode.RegistryKey);
                }
            }
        }

        /// <summary>
        /// Builds a QueryValueNames request for the key's hive, path and rights. Its answer
        /// supplies the value names that drive the second batch.
        /// </summary>
        private static RegistryRequestInfo GetValueNamesRequestInfo(IRegistryKey regKey)
        {
            if (regKey == null) { return null; }
            var registryKeyWrapper = (RegistryKeyWrapper)regKey;
            var regRequest = new RegistryRequestInfo
            {
                Command = RegistryCommandsEnum.QueryValueNames,
                Hive = registryKeyWrapper.Hive,
                Path = registryKeyWrapper.RegPath,
                Rights = registryKeyWrapper.Rights
            };

            return regRequest;

        }

        /// <summary>
        /// Builds a new wrapper from the parent's wrapper and sets RegPath to the full path given.
        /// Nothing is opened here.
        /// </summary>
        private static IRegistryKey OpenSubKey(IRegistryKey reg, string keyParentMatch)
        {
            var registryKeyWrapper = new RegistryKeyWrapper((RegistryKeyWrapper)reg) { RegPath = keyParentMatch };

            return registryKeyWrapper;
        }
        /// <summary>
        /// Same as the overload above, but also stores the access rights as an int on the wrapper;
        /// every request built from this key carries them.
        /// </summary>
        private static IRegistryKey OpenSubKey(IRegistryKey reg, string keyParentMatch, RegistryRights perms)
        {
            var registryKeyWrapper = OpenSubKey(reg, keyParentMatch) as RegistryKeyWrapper;

            if (registryKeyWrapper == null) { return null; }

            registryKeyWrapper.Rights = (int)perms;
            // PLEASE DON'T CHANGE THE RIGHTS

            return registryKeyWrapper;
        }

        /// <summary>
        /// Expands the first '*' in key. For SYSTEM\CurrentControlSet\Enum\USBSTOR\*, parentPath is
        /// ...\USBSTOR, keyMatch is '*' and restOfKey is empty, so each subkey S becomes
        /// ...\USBSTOR\S. For U\Software\Microsoft\Office\*.0\*\File MRU, parentPath is ...\Office,
        /// maxChars is 3, keyMatch is '*.0' and restOfKey is \*\File MRU.
        /// </summary>
        private static List<string> GetSubKeys(RegistryKeyNode node, string key)
        {
            if (node == null) { return null; }

            List<string> newKeys = new List<string>();
            try
            {
                // A '*' with no backslash before it makes LastIndexOf return -1, so the Substring
                // call throws and the catch returns an empty list.
                string keyParentMatch = key.Substring(0, key.IndexOf("*"));
                string parentPath = keyParentMatch.Substring(0, keyParentMatch.LastIndexOf("\\"));
                string keyParentMatchPart1 = key.Substring(keyParentMatch.LastIndexOf("\\") + 1);
                int maxChars;
                if ((keyParentMatchPart1.Length > 1) && keyParentMatchPart1.Contains("\\"))
                {
                    maxChars = keyParentMatchPart1.Substring(0, keyParentMatchPart1.IndexOf("\\")).Length;
                }
                else
                {
                    maxChars = keyParentMatchPart1.Length;
                }
                string keyMatch = key.Substring(keyParentMatch.LastIndexOf("\\") + 1, maxChars);
                // The offset counts from the start of the wildcard segment, so restOfKey begins
                // right after that segment.
                string restOfKey = key.Substring(keyParentMatch.LastIndexOf("\\") + 1 + maxChars);
                var parentRegKey = OpenSubKey(node.RegistryKey, parentPath);
                if (parentRegKey != null)
                {
                    var wp = new WildcardPattern(keyMatch);
                    // The parent is listed through its own QuerySubKeys request while the tree is
                    // built, so each wildcard node costs one GetRegistryResponse call outside the
                    // batches.
                    var subKeyNames = GetSubKeyNames(parentRegKey);
                    if (subKeyNames != null)
                    {
                        // In PowerShell's WildcardPattern, '*' matches any run of characters and
                        // '?' matches any single character.
                        foreach (var subKeyName in subKeyNames.Where(t => wp.IsMatch(t)))
                        {
                            var newKey = parentPath + @"\" + subKeyName + restOfKey;
                            newKeys.Add(newKey);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                s_log.Error("GetSubKeys", ex);
            }

            return newKeys;
        }

        /// <summary>
        /// Reads the interface properties directly, so unlike the other request builders it needs
        /// no cast.
        /// </summary>
        private static RegistryRequestInfo GetSubKeyNamesRequestInfo(IRegistryKey regKey)
        {
            if (regKey == null) { return null; }
            var regRequest = new RegistryRequestInfo
            {
                Command = RegistryCommandsEnum.QuerySubKeys,
                Hive = regKey.Hive,
                Path = regKey.RegPath,
                Rights = regKey.Rights
            };

            return regRequest;

        }

        /// <summary>
        /// Sends one QuerySubKeys request and returns its names. Failures give an empty array, but
        /// a response whose SubKeyNames is null is passed through, which is why callers check for
        /// null.
        /// </summary>
        private static string[] GetSubKeyNames(IRegistryKey registryKey)
        {
            try
            {
                var registryRequestInfo = GetSubKeyNamesRequestInfo(registryKey);
                if (registryRequestInfo == null) { return null; }
                var registryRequest = new RegistryRequest();
                registryRequest.AddRegistryRequestSafe(registryRequestInfo);

                var registryResponse = RegistryHelper.GetRegistryResponse(registryRequest, 50);

                if (registryResponse == null)
                {
                    return new string[0];
                }

                if (registryResponse.OnError)
                {
                    return new string[0];
                }

                if (registryResponse.RegistryResponses == null)
                {
                    return new string[0];
                }

                var registryResponseDictionary = registryResponse.GetResponseAsDictionary();

                if (registryResponseDictionary.Count != registryRequest.NumOfRequests)
                {
                    s_log.ErrorFormat("RegistryResponses[{0}] != registryRequests[{1}]", registryResponseDictionary.Count, registryRequest.NumOfRequests);
                }

                if (!registryResponseDictionary.ContainsKey(registryRequestInfo))
                {
                    s_log.ErrorFormat("CouldNotGetRegistryData::registryRequest[{0}]", registryRequestInfo);
                    return new string[0];
                }

                return registryResponseDictionary[registryRequestInfo].SubKeyNames;
            }
            catch (Exception ex)
            {
                s_log.Error("GetSubKeyNames", ex);
                return new string[0];
            }
        }
    }
}
