/*
 * Carries the context of a failed transfer operation alongside the usual message and inner
 * exception: the transfer, URL, HTTP request and response, and XML payload. ToString turns that
 * context into a multi-section text report. UnPack finds such an exception inside a chain of
 * wrapping exceptions. All context is fixed at construction except DetailNeeded, which stays
 * settable.
 */
using System;
using System.Xml;
using System.IO;

namespace TransferLibrary.Managers
{
    public class TransferException : Exception , IPermanentException
    {
        public bool IsPermanent
        {
            get;
            private set;
        }

        public TransferLibrary.Interfaces.ITransfer Transfer
        {
            get;
            private set;
        }

        public KnownExceptionReason? Reason
        {
            get;
            private set;
        }

        public TransferExceptionType? Type
        {
            get;
            private set;
        }
        public Uri Url
        {
            get;
            private set;
        }

        public HttpMessage.Request HttpRequest
        {
            get;
            private set;
        }

        public HttpMessage.Response HttpResponse
        {
            get;
            private set;
        }

        public string XmlData
        {
            get;
            private set;
        }

        public bool DetailNeeded
        {
            get;
            set;
        }

        /// <summary>
        /// Puts the type only into the message text; the Type property stays null with this
        /// constructor.
        /// </summary>
        [Obsolete]
        public TransferException(TransferExceptionType exceptionType)
            : this(string.Concat("Transfer exception: ", exceptionType)) { }

        /// <summary>
        /// Every argument except the message is optional. IsPermanent defaults to false and
        /// DetailNeeded to true.
        /// </summary>
        public TransferException(
            string message,
            TransferLibrary.Interfaces.ITransfer transfer = null,
            Exception innerException = null,
            KnownExceptionReason? reason = null,
            Uri url = null,
            string xmlData = null,
            HttpMessage.Request httpRequest = null,
            HttpMessage.Response httpResponse = null,
            TransferExceptionType? type = null,
            bool isPermanent = false,
            bool detailNeeded = true)
            : base(message, innerException)
        {
            Transfer = transfer;
            Url = url;
            this.Type = type;
            this.XmlData = xmlData;
            this.HttpRequest = httpRequest;
            this.HttpResponse = httpResponse;
            this.Reason = reason;
            this.IsPermanent = isPermanent;
            this.DetailNeeded = detailNeeded;
        }

        /// <summary>
        /// Sections appear only for values that are set: the message, then URL, file, HTTP request,
        /// HTTP response and XML data, each followed by a blank line. The report ends with the base
        /// text, which holds the type, stack trace and inner exceptions.
        /// </summary>
        public override string ToString()
        {
            var result = new StringWriter();

            result.WriteLine(Message);
            result.WriteLine();
            result.WriteLine();

            if (Url != null)
            {
                result.WriteLine(string.Concat("Url: ", this.Url));
                result.WriteLine();
            }

            if (Transfer != null && Transfer.ServerKey != null)
            {
                // Shows FileString and ServerId joined by a slash when both are non-empty;
                // otherwise it falls back to the transfer's ServerUrl.
                var filename =
                    Transfer.ServerKey != null
                    &&
                    !string.IsNullOrEmpty(Transfer.ServerKey.FileString)
                    &&
                    !string.IsNullOrEmpty(Transfer.ServerKey.ServerId)
                        ? string.Format("{0}/{1}", Transfer.ServerKey.FileString, Transfer.ServerKey.ServerId)
                        : Transfer.ServerUrl;

                result.WriteLine("File: {0}, {1} parts", filename, Transfer.PartCount);
                result.WriteLine();
            }

            if (HttpRequest != null)
            {
                result.WriteLine("Http request:");
                result.WriteLine("-------------");
                result.WriteLine(HttpRequest.ToString());
                result.WriteLine();
            }

            if (HttpResponse != null)
            {
                result.WriteLine("Http response:");
                result.WriteLine("--------------");
                result.WriteLine(HttpResponse.ToString());
                result.WriteLine();
            }

            if (this.XmlData != null)
            {
                result.WriteLine("Xml data:");
                result.WriteLine("---------");
                result.WriteLine(this.XmlData);
                result.WriteLine();
            }

            result.WriteLine(base.ToString());

            return result.ToString();
        }

        /// <summary>
        /// Checks the exception itself first and then each InnerException in turn. It returns the
        /// outermost TransferException found, or null when there is none or exc is null.
        /// </summary>
        public static TransferException UnPack(Exception exc)
        {
            while (exc != null)
            {
                var tex = exc as TransferException;
                if (tex != null)
                    return tex;

                exc = exc.InnerException;
            }

            return null;
        }
    }
}
