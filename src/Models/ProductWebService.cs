/*
 * Fills empty catalog fields of a printer with the first result of a product-ID lookup, reached
 * through framework helper calls by name.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvoFen.Models
{
    public static class ProductWebService
    {
        /// <summary>
        /// Queries by product number only, since the serial list stays null. Values from the first
        /// result are copied only into empty fields, so existing device values win. Returns true
        /// once a non-null result array arrives, even if every copied value is null. It returns
        /// false for a null device or on any exception, and the changes land on the passed object.
        /// </summary>
        internal static bool GetProductImageFileFromPIDS(ref PrinterDevice printerDevice)
        {
            bool bResult = false;
            try
            {

                if (printerDevice != null)
                {
                    List<string> serialNos = null;
                    List<string> prodNos = null;

                    var pn = printerDevice.ProductNumber;

                    if (pn != null)
                    {
                        // For example, "ABC12A#B19" is sent as "ABC12A". A null product number
                        // leaves prodNos null.
                        if (pn.Contains('#'))
                        {
                            pn = pn.Substring(0, pn.IndexOf('#'));
                        }
                        prodNos = new List<string>() { pn };
                    }

                    #region Get ProductInfo from ProductIDService
                    object[] parameters = new object[] { "ObvoFen", serialNos, null, prodNos };
                    object pidMgrInstance = CommonUtils.InvokeHPFrameworkServiceInterface<object>("Interfaces.ServiceInterface", "Instance");
                    // An empty array passes the null check but then fails at index 0, which lands
                    // in the catch and returns false.
                    object[] pids_result = CommonUtils.InvokeHPFrameworkServiceInterface<object[]>("Interfaces.ServiceInterface", "GetDevicesInfoFromPID", parameters, pidMgrInstance);
                    if (pids_result != null)
                    {
                        var imageUri = CommonUtils.InvokeHPFrameworkCommon<object>("Devices.ProductIDServiceResult", "LgImgUri", null, pids_result[0]);
                        var prodLineCode = CommonUtils.InvokeHPFrameworkCommon<object>("Devices.ProductIDServiceResult", "ProductLineCode", null, pids_result[0]);
                        var prodNo = CommonUtils.InvokeHPFrameworkCommon<object>("Devices.ProductIDServiceResult", "ProductNumber", null, pids_result[0]);
                        var prodName = CommonUtils.InvokeHPFrameworkCommon<object>("Devices.ProductIDServiceResult", "ProductName", null, pids_result[0]);
                        if (string.IsNullOrEmpty(printerDevice.ProductLineCode))
                        {
                            printerDevice.ProductLineCode = prodLineCode?.ToString();
                        }

                        if (string.IsNullOrEmpty(printerDevice.ImageUri))
                        {
                            printerDevice.ImageUri = imageUri?.ToString();
                        }
                        if (string.IsNullOrEmpty(printerDevice.ProductNumber))
                        {
                            printerDevice.ProductNumber = prodNo?.ToString();
                        }
                        if (string.IsNullOrEmpty(printerDevice.Name))
                        {
                            printerDevice.Name = prodName?.ToString();
                        }
                        bResult = true;
                    }
                    #endregion
                }

            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in GetProductImageFileFromPIDS() => " + ex.Message, DebugLog.IndentType.None); }
            }
            return bResult;
        }
    }
}
