/*
 * Queries a networked printer over plain HTTP on its Location or port-connection address and turns
 * the XML it returns into status values or a PrinterDevice. Each call builds its own
 * HttpWebRequest with a 15-second timeout and reads the whole response body. Namespace prefixes
 * are stripped from the text so that XDocument lookups by local name match. The firmware-update
 * methods form a sequence: EnableAutomaticFirmwareUpdates first asks IsPrinterIdle for the
 * firmware state and sends the PUT only when the printer reports idle. Errors are caught inside
 * each method and mapped to a default result (NotDetected, null, Error, -1), so callers never see
 * an exception.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;

namespace ObvoFen.Models
{
    /// <summary>
    /// The static constructor sets process-wide ServicePointManager settings before any member
    /// runs, so they also apply to every other HttpWebRequest in the application domain.
    /// </summary>
    internal static class EmbeddedPrinterService
    {
        /// <summary>
        /// Sets the protocols that the printer requests allow and the certificate check.
        /// </summary>
        static EmbeddedPrinterService()
        {
            // Only these three protocol versions are allowed for any HTTPS connection opened by
            // the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // The callback replaces the default certificate check for the whole process. It is
            // consulted only for HTTPS connections, and every URL built in this class uses http.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(
                delegate (Object obj, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
                {
                    if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("ServerCertificateValidationCallback called.", DebugLog.IndentType.None); }

                    // A certificate is accepted only when the platform found no policy error. Any
                    // name mismatch, chain problem or missing certificate rejects it.
                    return errors == SslPolicyErrors.None;
                }
            );
        }

        /// <summary>
        /// Get the printer status.
        /// </summary>
        /// <param name="printerDevice">The printer to check status.</param>
        /// <returns>Return the printer status.</returns>
        public static EPrinterStatus GetPrinterStatus(PrinterDevice printerDevice)
        {
            // NotDetected stays the result when the request throws, including a timeout or a
            // refused connection, or when the status code is not 200.
            EPrinterStatus printerStatus = EPrinterStatus.NotDetected;
            try
            {
                // Location is placed directly after the scheme, so it must be a host or host:port
                // with no scheme of its own.
                HttpWebRequest httpRequest = WebRequest.Create("http://" + printerDevice.Location) as HttpWebRequest;
                httpRequest.Proxy = WebRequest.DefaultWebProxy;
                httpRequest.ContentType = "text/xml";
                httpRequest.KeepAlive = true;
                httpRequest.Method = "GET";
                // The timeout is in milliseconds and covers GetResponse. When it expires,
                // GetResponse throws a WebException, which is logged and ends the method with
                // NotDetected.
                httpRequest.Timeout = 15000; // 15s

                using (HttpWebResponse httpResponse = httpRequest.GetResponse() as HttpWebResponse)
                {
                    if (httpResponse.StatusCode == HttpStatusCode.OK)
                    {
                        // Any reachable printer counts as Online only when WorkOffline is
                        // explicitly false. A null WorkOffline falls back to true, so a reachable
                        // printer with WorkOffline unset is reported Offline.
                        printerStatus = (printerDevice.WorkOffline ?? true) ? EPrinterStatus.Offline : EPrinterStatus.Online;
                    }

                    httpResponse.Close();
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in GetPrinterStatus(): " + ex.Message, DebugLog.IndentType.None); }
            }

            return printerStatus;
        }

        /// <summary>
        /// Get printer if idle.
        /// </summary>
        /// <param name="printerDevice">The printer to check.</param>
        /// <returns>Return true if the printer is idle, false if it is not, and null if the state could not be read.</returns>
        private static bool? IsPrinterIdle(PrinterDevice printerDevice)
        {
            // A null result means the state could not be read: the request threw, the body was not
            // valid XML, or the status code was not 200.
            bool? isPrinterIdle = null;
            try
            {
                string fwServiceUrl = "/FirmwareUpdate/WebFWUpdate/State";
                HttpWebRequest httpRequest = WebRequest.Create("http://" + printerDevice.Location + fwServiceUrl) as HttpWebRequest;
                httpRequest.Proxy = WebRequest.DefaultWebProxy;
                httpRequest.ContentType = "text/xml";
                httpRequest.KeepAlive = true;
                httpRequest.Method = "GET";
                httpRequest.Timeout = 15000; // 15s

                using (HttpWebResponse httpResponse = httpRequest.GetResponse() as HttpWebResponse)
                {
                    if (httpResponse.StatusCode == HttpStatusCode.OK)
                    {
                        string strContent = "";
                        using (Stream resStream = httpResponse.GetResponseStream())
                        {
                            StreamReader sr = new StreamReader(resStream);
                            strContent = sr.ReadToEnd();
                            sr.Close();
                            resStream.Close();
                        }

                        // The document is read by local element names with no XML namespace.
                        // Removing the prefix from element names lets
                        // Element("FirmwareUpdateState") match. The xmlns declaration itself stays
                        // valid because it reads "fwudyn=" rather than "fwudyn:".
                        XDocument xdoc = XDocument.Parse(strContent.Replace("fwudyn:", ""));

                        // The comparison with true turns a missing element or a missing Status
                        // value into false, not null. For example, a Status of "Idle" lowercases
                        // to "idle" and gives true, while "Busy" gives false.
                        isPrinterIdle = xdoc?.Element("FirmwareUpdateState")?.Element("Status")?.Value?.ToLower()?.Equals("idle") == true;
                    }

                    httpResponse.Close();
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in IsPrinterIdle(): " + ex.Message, DebugLog.IndentType.None); }
            }

            return isPrinterIdle;
        }

        /// <summary>
        /// Enable or disable automataic firmware setting: disabled or enabled for both automatic firmware update check and download.
        /// </summary>
        /// <param name="printerDevice">Printer to be set.</param>
        /// <param name="enableAutomaticFirmware">Set automatic firmware to enabled when this parameter is true, otherwise set automaticfirmware to disabled.</param>
        /// <returns>EAutoFirmwareStatusChangedResult.Changed means success, EAutoFirmwareStatusChangedResult.NotIdle means printer is not idle so that cound not be changed, EAutoFirmwareStatusChangedResult.Error means getting error, EAutoFirmwareStatusChangedResult.Timeout means request is timeout.</returns>
        internal static EAutoFirmwareStatusChangedResult EnableAutomaticFirmwareUpdates(PrinterDevice printerDevice, bool enableAutomaticFirmware)
        {
            // Error is kept when the PUT fails with a non-timeout WebException or when any other
            // exception is caught.
            EAutoFirmwareStatusChangedResult result = EAutoFirmwareStatusChangedResult.Error;
            try
            {
                // The idle check must come first. Its three-way result decides whether the
                // configuration is sent at all.
                bool? isIdle = IsPrinterIdle(printerDevice);
                if (isIdle == true)
                {
                    // Both AutomaticCheck and AutomaticUpdate receive the same word. For example,
                    // true writes "enabled" into both elements.
                    string enableStatus = enableAutomaticFirmware ? "enabled" : "disabled";
                    string fwServiceUrl = "/FirmwareUpdate/WebFWUpdate/Config";
                    HttpWebRequest httpRequest = WebRequest.Create("http://" + printerDevice.Location + fwServiceUrl) as HttpWebRequest;
                    httpRequest.Proxy = WebRequest.DefaultWebProxy;
                    httpRequest.ContentType = "text/xml";
                    httpRequest.KeepAlive = true;
                    httpRequest.Method = "PUT";
                    httpRequest.Timeout = 15000; // 15s

                    StringBuilder body = new StringBuilder();
                    body.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                    body.Append("<fwudyn:FirmwareUpdateConfig xsi:schemaLocation=\"http://www.hp.com/schemas/imaging/con/ledm/firmwareupdatedyn/2010/12/12 FirmwareUpdateDyn.xsd\" ");
                    body.Append("xmlns:fwudyn=\"http://www.hp.com/schemas/imaging/con/ledm/firmwareupdatedyn/2010/12/12\" ");
                    body.Append("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">");
                    body.Append(string.Format("<fwudyn:AutomaticCheck>{0}</fwudyn:AutomaticCheck>", enableStatus));
                    body.Append(string.Format("<fwudyn:AutomaticUpdate>{0}</fwudyn:AutomaticUpdate>", enableStatus));
                    body.Append("</fwudyn:FirmwareUpdateConfig>");

                    // The body is encoded as UTF-8 to match the encoding declared in the XML
                    // prolog.
                    Byte[] bytesContents = UTF8Encoding.UTF8.GetBytes(body.ToString());
                    // ContentLength has to be set before GetRequestStream is called, and it must
                    // equal the number of bytes written below. For this ASCII-only body, that is
                    // also the character count.
                    httpRequest.ContentLength = bytesContents.Length;

                    using (Stream requestStream = httpRequest.GetRequestStream())
                    {
                        requestStream.Write(bytesContents, 0, bytesContents.Length);
                        requestStream.Close();

                        // GetResponse is what actually sends the request and waits for the reply.
                        // An error status from the printer throws a WebException here, so the
                        // Changed result below is not reached.
                        using (HttpWebResponse response = httpRequest.GetResponse() as HttpWebResponse)
                        {
                            response.Close();
                        }
                    }

                    // Changed is reached only after the response arrived without an exception. The
                    // response content is not examined.
                    result = EAutoFirmwareStatusChangedResult.Changed;
                }
                else
                {
                    if (isIdle == false)
                    {
                        result = EAutoFirmwareStatusChangedResult.NotIdle;
                        // This WebException is caught by the WebException handler below. Its
                        // status is not Timeout, so the result stays NotIdle and nothing is
                        // logged.
                        throw new WebException("Printer is not idle. Automatic Firmware Update Status only can be changed when printer is in idle status.");
                    }
                    else
                    {
                        // A null idle reading is reported as Timeout, whatever the reason
                        // IsPrinterIdle could not read the state.
                        result = EAutoFirmwareStatusChangedResult.Timeout;
                    }
                }
            }
            catch (WebException ex2)
            {
                // Only a timeout changes the result. Other WebException statuses keep the value
                // already assigned, such as Error or NotIdle, and are not logged.
                if (ex2.Status == WebExceptionStatus.Timeout)
                {
                    result = EAutoFirmwareStatusChangedResult.Timeout;
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in EnableAutomaticFirmwareUpdates(): " + ex.Message, DebugLog.IndentType.None); }
            }

            return result;
        }

        /// <summary>
        /// Get the printer automatic firmware update setting status from the automatic update value: disabled gives Disabled,
        /// enabled gives Enabled. Otherwise, the result is NotDetected.
        /// </summary>
        /// <param name="printerDevice">Printer to be checked.</param>
        /// <returns>Return the printer automatic firmware update status EAutoFirmwareUpdateStatus.Disabled or EAutoFirmwareUpdateStatus.Enabled or EAutoFirmwareUpdateStatus.NotDetected.</returns>
        public static EAutoFirmwareUpdateStatus GetPrinterAutomaticFirmwareUpdateStatus(PrinterDevice printerDevice)
        {
            // NotDetected is returned when the request fails, the status code is not 200, the XML
            // lacks the expected elements, or the value is neither word below.
            EAutoFirmwareUpdateStatus autoFirmwareUpdateStatus = EAutoFirmwareUpdateStatus.NotDetected;
            try
            {
                string fwServiceUrl = "/FirmwareUpdate/WebFWUpdate/Config";
                HttpWebRequest httpRequest = WebRequest.Create("http://" + printerDevice.Location + fwServiceUrl) as HttpWebRequest;
                httpRequest.Proxy = WebRequest.DefaultWebProxy;
                httpRequest.ContentType = "text/xml";
                httpRequest.KeepAlive = true;
                httpRequest.Method = "GET";
                httpRequest.Timeout = 15000; // 15s

                using (HttpWebResponse httpResponse = httpRequest.GetResponse() as HttpWebResponse)
                {
                    if (httpResponse.StatusCode == HttpStatusCode.OK)
                    {
                        string strContent = "";
                        using (Stream respStream = httpResponse.GetResponseStream())
                        {
                            StreamReader sr = new StreamReader(respStream);
                            strContent = sr.ReadToEnd();
                            sr.Close();
                            respStream.Close();
                        }

                        var xml = XDocument.Parse(strContent.Replace("fwudyn:", ""));
                        // A missing FirmwareUpdateConfig or AutomaticUpdate element makes the
                        // chained Element call throw a NullReferenceException. That exception is
                        // caught below and leaves NotDetected.
                        var updateStatus = xml.Element("FirmwareUpdateConfig").Element("AutomaticUpdate").Value;

                        // The comparison is exact and case-sensitive. "Disabled" or "enabled "
                        // with a trailing space therefore stays NotDetected, unlike the lowercased
                        // comparison in IsPrinterIdle.
                        if (updateStatus == "disabled")
                        {
                            autoFirmwareUpdateStatus = EAutoFirmwareUpdateStatus.Disabled;
                        }
                        else if (updateStatus == "enabled")
                        {
                            autoFirmwareUpdateStatus = EAutoFirmwareUpdateStatus.Enabled;
                        }
                    }

                    httpResponse.Close();
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in GetPrinterAutomaticFirmwareUpdateStatus(): " + ex.Message, DebugLog.IndentType.None); }
            }

            return autoFirmwareUpdateStatus;
        }

        /// <summary>
        /// Get Printer from embedded printer.
        /// </summary>
        /// <param name="portConnection">Printer location.</param>
        /// <returns>Return PrinterDevice object if search successfully, otherwise return null.</returns>
        internal static PrinterDevice GetPrinterDeviceFromPrinterLEDMService(string portConnection)
        {
            // Null is returned on any failure, including a missing element in the product XML.
            PrinterDevice pDevice = null;
            try
            {
                // portConnection serves as both the host part of this URL and the Location stored
                // on the new device.
                HttpWebRequest httpRequest = WebRequest.Create("http://" + portConnection + "/DevMgmt/ProductConfigDyn.xml") as HttpWebRequest;
                httpRequest.Proxy = WebRequest.DefaultWebProxy;
                httpRequest.ContentType = "text/xml";
                httpRequest.KeepAlive = true;
                httpRequest.Method = "GET";
                httpRequest.Timeout = 15000; // 15s

                using (HttpWebResponse httpResponse = httpRequest.GetResponse() as HttpWebResponse)
                {
                    if (httpResponse.StatusCode == HttpStatusCode.OK)
                    {
                        string strContent = "";
                        using (Stream respStream = httpResponse.GetResponseStream())
                        {
                            StreamReader sr = new StreamReader(respStream);
                            strContent = sr.ReadToEnd();
                            sr.Close();
                            respStream.Close();
                        }

                        httpResponse.Close();

                        // Three prefixes are stripped so that the unprefixed element names below
                        // match. Each of the four child elements must exist, or the Value access
                        // throws and the method returns null.
                        XElement productInformation = XDocument.Parse(strContent.Replace("prdcfgdyn2:", "").Replace("prdcfgdyn:", "").Replace("dd:", "")).Element("ProductConfigDyn").Element("ProductInformation");

                        string productName = productInformation.Element("MakeAndModel").Value;
                        string serialNumber = productInformation.Element("SerialNumber").Value;
                        string productNumber = productInformation.Element("ProductNumber").Value;
                        string uuid = productInformation.Element("UUID").Value;
                        // This makes a second, separate request to the printer. A failed count is
                        // stored as -1 rather than failing the whole device lookup.
                        int printCount = GetPrintCount(portConnection);
                        pDevice = new PrinterDevice { FullSerialNumber = serialNumber, Name = productName, ProductNumber = productNumber, PrintCount = printCount, Location = portConnection, UUID = uuid };

                        // Update with the stored image and URLs.
                        if (pDevice != null && !pDevice.TryReadingAdditionalDataFromHPSA())
                        {
                            // When TryReadingAdditionalDataFromHPSA reports failure,
                            // ProductWebService receives the device by reference as a fallback.
                            // Any exception it throws is caught below and makes the method return
                            // null.
                            ProductWebService.GetProductImageFileFromPIDS(ref pDevice);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in GetPrinterDeviceFromPrinterLEDMService(" + portConnection + "): " + ex.Message, DebugLog.IndentType.None); }
            }

            return pDevice;
        }

        /// <summary>
        /// Get the printer print count.
        /// </summary>
        /// <param name="portConnection">Printer location.</param>
        /// <returns>Return the printer print count, otherwise return -1 if catch exception.</returns>
        private static int GetPrintCount(string portConnection)
        {
            // The value -1 marks a count that could not be read: a request failure, a non-200
            // status, missing elements, or a value that int.Parse rejects.
            int printCount = -1;
            try
            {
                HttpWebRequest httpRequest = WebRequest.Create("http://" + portConnection + "/DevMgmt/ProductUsageDyn.xml") as HttpWebRequest;
                httpRequest.Proxy = WebRequest.DefaultWebProxy;
                httpRequest.ContentType = "text/xml";
                httpRequest.KeepAlive = true;
                httpRequest.Method = "GET";
                httpRequest.Timeout = 15000; // 15s

                using (HttpWebResponse httpResponse = httpRequest.GetResponse() as HttpWebResponse)
                {
                    if (httpResponse.StatusCode == HttpStatusCode.OK)
                    {
                        string strContent = "";
                        using (Stream respStream = httpResponse.GetResponseStream())
                        {
                            StreamReader sr = new StreamReader(respStream);
                            strContent = sr.ReadToEnd();
                            sr.Close();
                            respStream.Close();
                        }

                        httpResponse.Close();

                        // TotalImpressions must be a plain integer within Int32 range. For
                        // example, "12345" gives 12345, while an empty or oversized value throws
                        // and leaves -1.
                        printCount = int.Parse(XDocument.Parse(strContent.Replace("pudyn:", "").Replace("dd:", "")).Element("ProductUsageDyn").Element("PrinterSubunit").Element("TotalImpressions").Value);
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in GetPrintCount(): " + ex.Message, DebugLog.IndentType.None); }
            }

            return printCount;
        }
    }
}
