/*
 * Asks a dynamically loaded software-catalog module whether a printer has updates that are not yet
 * current. HasPendingUpdates resolves the service endpoint, using a registry override when
 * present. It then hands the endpoint to the checker class, creates a request object by reflection
 * through DynamicInvoke, and fills it with locale, OS, product number, a feature flag and product
 * line. Finally it calls GetSoftware and filters the returned entries by machine bitness. The work
 * runs on a pool thread while the caller waits up to 90 seconds.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObvoFen.Models
{
    public static class PrinterUpdateCheck
    {
        /// <summary>
        /// Holds the four values read from each returned entry. Only FTPUrl and Status affect the
        /// outcome.
        /// </summary>
        internal class PrinterDriverInfo
        {
            public string FTPUrl { get; set; }
            public string Status { get; set; }
            public string Title { get; set; }
            public string Type { get; set; }
        }
        /// <summary>
        /// Returns true only when at least one entry survives the bitness filter and none of the
        /// survivors has Status exactly "current". For example, surviving statuses "available" and
        /// "current" give false, and an empty survivor list also gives false. The result is null
        /// when nothing is returned, on an exception, or on timeout.
        /// </summary>
        public static bool? HasPendingUpdates(PrinterDevice currentPrint)
        {
            bool? bResult = null;
            Task.Run(() =>
            {
                try
                {
                    // Default endpoint, replaced below only by a non-empty registry value.
                    var hPitUrl = "https://pit.example/ediags";

                    #region Check if PITURL has value in hpsa_setting.xml
                    // A missing key, or a missing or empty PitUrl value, keeps the default
                    // endpoint.
                    RegistryKey hpssfKey = Registry.LocalMachine.OpenSubKey(@"Software\" + HPSACommon.Set64BitPath() + CommonUtils.GetHPPath() + "\\HPSSF");
                    if (hpssfKey != null)
                    {
                        if (hpssfKey.GetValue("PitUrl") != null)
                        {
                            var hPitUrlVal = hpssfKey.GetValue("PitUrl").ToString();
                            if (!string.IsNullOrEmpty(hPitUrlVal))
                            {
                                hPitUrl = hPitUrlVal;
                            }
                        }
                        hpssfKey.Close();
                    }
                    #endregion
                    // The module file name is appended directly, so the framework path must
                    // already end with a separator.
                    var sModulepath = CommonUtils.InvokeHPFrameworkCommon<string>("AppProperties.SupportAssistantCommon", "FrameworkPath") + @"Modules\HP.SSF.Controllers.Pit.dll";
                    var SwlsConstrObj = "SolutionsFrameworkService.Models.PitArgs";
                    var SwlsObjProp = "SolutionsFrameworkService.Models.SwlsObject";
                    var sPitClass = "HP.SSF.Controllers.Pit.SoftwareChecker";


                    // Passed as null, so no progress is reported.
                    Action<int, DateTime, object> progressCallback = null;
                    DynamicInvoke.Invoke(sModulepath, sPitClass, null, new object[] { hPitUrl, progressCallback });

                    var swlsObj = DynamicInvoke.Invoke(sModulepath, SwlsConstrObj);

                    #region populate PIT object
                    // Expects a locale with a hyphen, such as "en-US". Without one, locale[1]
                    // throws and the method returns null.
                    var locale = CommonUtils.CurrentLocale.Split('-');
                    var sLC = locale[0];
                    var sCC = locale[1];
                    var sOS = CommonUtils.InvokeHPFrameworkCommon<string>("SystemInformation.OSInformation", "WindowNTVersion");

                    DynamicInvoke.Invoke(sModulepath, SwlsConstrObj, "LC", sLC, swlsObj);
                    DynamicInvoke.Invoke(sModulepath, SwlsConstrObj, "CC", sCC, swlsObj);
                    DynamicInvoke.Invoke(sModulepath, SwlsConstrObj, "OS", sOS, swlsObj);
                    DynamicInvoke.Invoke(sModulepath, SwlsConstrObj, "Client", "HPSA", swlsObj);


                    if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Start get updates for printer " + currentPrint.ProductNumber, DebugLog.IndentType.None); }
                    {
                        var productNumber = currentPrint.ProductNumber;
                        if (!string.IsNullOrEmpty(productNumber))
                        {
                            // Drops everything from the first '#', so "ABC12A#B19" becomes
                            // "ABC12A". A '#' at index 0 is left in place because the test is i >
                            // 0.
                            var i = productNumber.IndexOf("#");
                            if (i > 0)
                                productNumber = productNumber.Substring(0, i);
                        }
                        DynamicInvoke.Invoke(sModulepath, SwlsConstrObj, "ProductNumber", productNumber, swlsObj);
                        // A non-empty secondary serial on the device selects the feature string;
                        // otherwise an empty string is sent.
                        var bSam = !string.IsNullOrEmpty(currentPrint.SamsungSerial);
                        DynamicInvoke.Invoke(sModulepath, SwlsConstrObj, "ProductFeature", bSam ? "samsung" : "", swlsObj);
                        DynamicInvoke.Invoke(sModulepath, SwlsConstrObj, "ProductLine", currentPrint.ProductLineCode, swlsObj);
                    }
                    #endregion

                    if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Invoke pits", DebugLog.IndentType.None); }

                    // Anything that is not a non-generic IList becomes null, and an empty or null
                    // list leaves the result null rather than false.
                    var lstUpdates = DynamicInvoke.Invoke(sModulepath, sPitClass, "GetSoftware", swlsObj) as IList;
                    if (lstUpdates != null && lstUpdates.Count > 0)
                    {
                        if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Detected updates count = " + lstUpdates.Count, DebugLog.IndentType.None); }

                        List<PrinterDriverInfo> driverScanInfoList = new List<PrinterDriverInfo>();
                        bool x64 = HPSACommon.Is64BitSystem;

                        if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("---------------------Detected updates details----------------", DebugLog.IndentType.None); }

                        foreach (var lstUpdate in lstUpdates)
                        {
                            var sFTPURL = DynamicInvoke.Invoke(sModulepath, SwlsObjProp, "FtpURL", null, lstUpdate, true, false);
                            var sStatus = DynamicInvoke.Invoke(sModulepath, SwlsObjProp, "Status", null, lstUpdate, true, false);
                            var sTitle = DynamicInvoke.Invoke(sModulepath, SwlsObjProp, "Title", null, lstUpdate, true, false);
                            var sType = DynamicInvoke.Invoke(sModulepath, SwlsObjProp, "Type", null, lstUpdate, true, false);
                            if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Title => " + sTitle + " | Status = " + sStatus, DebugLog.IndentType.None); }
                            PrinterDriverInfo driverInfo = new PrinterDriverInfo()
                            {
                                FTPUrl = sFTPURL?.ToString(),
                                Status = sStatus?.ToString(),
                                Title = sTitle?.ToString(),
                                Type = sType?.ToString()
                            };

                            // URLs mentioning x86 are kept only on 32-bit systems, x64 only on
                            // 64-bit systems, and all others always. Because x86 is tested first,
                            // a URL mentioning both counts as x86.
                            if (sFTPURL != null && sFTPURL.ToString().Contains("x86"))
                            {
                                if (!x64)
                                {
                                    driverScanInfoList.Add(driverInfo);
                                }
                            }
                            else if (sFTPURL != null && sFTPURL.ToString().Contains("x64"))
                            {
                                if (x64)
                                {
                                    driverScanInfoList.Add(driverInfo);
                                }
                            }
                            else
                            {
                                driverScanInfoList.Add(driverInfo);
                            }
                        }

                        bResult = driverScanInfoList?.Count > 0 && driverScanInfoList.Count(obj => obj.Status == "current") == 0;
                        if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Based on the filters, pending updates = " + bResult.ToString(), DebugLog.IndentType.None); }
                        if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("---------------------Detected updates details----------------", DebugLog.IndentType.None); }
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in GetUpdates for printer: " + currentPrint.Name + " [" + currentPrint.ProductNumber + "] - Exception = " + ex.Message, DebugLog.IndentType.None); }
                }
            }).Wait(new TimeSpan(0, 1, 30));
            return bResult;
        }

    }
}
