// Replacement of the PAX POSLink library, which no package registry serves: only the classes and
// members that frmRun calls. ProcessTrans sends the request that is set to the terminal over TCP as
// one text line, its fields joined by '|', and reads the answer line "ResultCode|Message".
using System;
using System.IO;
using System.Net.Sockets;

namespace POSLink
{
    public enum ProcessTransResultCode { OK, Timeout, ERROR }

    public class ProcessTransResult
    {
        public ProcessTransResultCode Code { get; set; }
        public string Msg { get; set; }
    }

    public class CommSetting
    {
        public string CommType { get; set; }
        public string DestIP { get; set; }
        public string DestPort { get; set; }
        public string SerialPort { get; set; }
        public string BaudRate { get; set; }
        /// <summary>Milliseconds to wait for the connection and for the answer.</summary>
        public string TimeOut { get; set; }
    }

    public class ManageRequest
    {
        public string TransType { get; set; }
        public string Trans { get; set; }

        public string ParseTransType(string transType)
        {
            return transType.Trim().ToUpperInvariant();
        }

        public string ParseTrans(string trans)
        {
            return trans.Trim().ToUpperInvariant();
        }
    }

    public class ManageResponse
    {
        public string ResultCode { get; set; }
    }

    public class BatchRequest
    {
        public string TransType { get; set; }
        public string Timestamp { get; set; }
        public string SAFIndicator { get; set; }
        public string ExtData { get; set; }
        public string RecordNum { get; set; }
        public string RefNum { get; set; }
        public string AuthCode { get; set; }
        public string ECRRefNum { get; set; }

        public string ParseTransType(string transType)
        {
            return transType.Trim().ToUpperInvariant();
        }
    }

    public class BatchResponse
    {
        public string ResultCode { get; set; }
        public string Message { get; set; }
    }

    public class PosLink
    {
        public CommSetting CommSetting { get; set; }
        public ManageRequest ManageRequest { get; set; }
        public ManageResponse ManageResponse { get; set; }
        public BatchRequest BatchRequest { get; set; }
        public BatchResponse BatchResponse { get; set; }

        /// <summary>
        /// Sends the ManageRequest, or else the BatchRequest, and fills the matching response.
        /// </summary>
        public ProcessTransResult ProcessTrans()
        {
            var result = new ProcessTransResult { Code = ProcessTransResultCode.OK };
            try
            {
                // This stub handles only TCP. The PAX library also offers serial (UART) and HTTP
                // connections.
                if (CommSetting.CommType != "TCP")
                {
                    throw new NotSupportedException("CommType not supported: " + CommSetting.CommType);
                }
                int timeOut = int.Parse(CommSetting.TimeOut);
                using (var client = new TcpClient())
                {
                    if (!client.ConnectAsync(CommSetting.DestIP, int.Parse(CommSetting.DestPort)).Wait(timeOut))
                    {
                        throw new TimeoutException();
                    }
                    var stream = client.GetStream();
                    new StreamWriter(stream) { AutoFlush = true }.WriteLine(ManageRequest != null
                        ? string.Join("|", ManageRequest.TransType, ManageRequest.Trans)
                        : string.Join("|", BatchRequest.TransType, BatchRequest.Timestamp, BatchRequest.SAFIndicator, BatchRequest.RecordNum,
                            BatchRequest.RefNum, BatchRequest.AuthCode, BatchRequest.ECRRefNum, BatchRequest.ExtData));
                    var reading = new StreamReader(stream).ReadLineAsync();
                    if (!reading.Wait(timeOut))
                    {
                        throw new TimeoutException();
                    }
                    string answer = reading.Result;
                    if (answer == null)
                    {
                        throw new IOException("The terminal closed the connection without an answer.");
                    }
                    string[] fields = answer.Split(new[] { '|' }, 2);
                    if (ManageRequest != null)
                    {
                        ManageResponse = new ManageResponse { ResultCode = fields[0] };
                    }
                    else
                    {
                        BatchResponse = new BatchResponse { ResultCode = fields[0], Message = fields.Length > 1 ? fields[1] : "" };
                    }
                }
            }
            catch (TimeoutException)
            {
                result.Code = ProcessTransResultCode.Timeout;
                result.Msg = "Timeout";
            }
            catch (Exception e)
            {
                result.Code = ProcessTransResultCode.ERROR;
                result.Msg = (e.InnerException ?? e).Message;
            }
            return result;
        }
    }
}
