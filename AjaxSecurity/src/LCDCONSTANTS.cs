/*
 * Holds two fixed text blocks. LegalText states the licence terms, the warranty exclusions and
 * limits of liability, and a notice about cloud logging with how to opt out of it. OptOut repeats
 * only that closing cloud-logging paragraph on its own, so it can be used separately from the full
 * terms.
 */
namespace AjaxSecurity
{
    internal static class LCDCONSTANTS
    {
        /// <summary>
        /// The paragraphs are separated by \r\n sequences, and the text ends with a trailing space.
        /// </summary>
        public const string LegalText = "This software provided by Northwind Controls Ltd T/A SELLEVAN either by download from our website or by direct installation on your Crestron home system using the Crestron Home Setup App which downloads the software via the drivers.crestron.io Portal API. Is subject to a licence.\r\nLicenses can be purchased from our website using the links during installation. By Installing this software on your Crestron home System you are accepting the Software download terms and conditions as detailed on our website www.vendor.example:\r\nPlease also see some of excerpts of our warranties and Limitations below\r\nWe warrant to you that your software programs will be supplied to you with reasonable care and skill.\r\nWe will not be liable to you in respect of any losses arising out of any event or events beyond our reasonable control.\r\nWe will not be liable to you in respect of any business losses, including (without limitation) loss of or damage to profits, income, revenue, use, production, anticipated savings, business, contracts, commercial opportunities or goodwill.\r\nWe will not be liable to you in respect of any loss or corruption of any data, database or software.\r\nWe will not be liable to you in respect of any special, indirect or consequential loss or damage.\r\nWe will endeavour, through best efforts, to maintain the software programs functionality as detailed in in the software datasheet and any bug fixes will be provided where the software falls short of reasonable acceptance tests.\r\nWhere software is providing control of 3rd party devices or reliant on 3rd party Operating systems no warranty is provided with respect to the reliability of the controlled device or changes to device protocol or indeed that of the consuming operating system.\r\nThe costs of uninstalling and reinstalling software and all commissioning, setup and testing resulting from a bug fix or free of charge upgrade are not included in the licence cost.\r\nSoftware products may be offered as products which offer extended functionality for the same device or function in the future. These may be separate, Purchasable products.\r\nPlease also note for the avoidance of doubt that these excerpts from our software download agreement are superseded by the live full document. Documentation contained in download packages may be out of date and the live document is the relevant contractual document .\r\nAs part of our best efforts to provide a continually evolving and improving solution we enable cloud logging of your system to our cloud logging server. If you wish to opt out of cloud logging then set the SELLEVAN Cloud logging attribute to false. SELLEVAN may retain customer logging data indefinitely. NB: Data logging will continue for any other drivers or modules where the data logging option remains enabled ";

        /// <summary>
        /// Matches the final paragraph of LegalText exactly, including its trailing space. If one
        /// is edited, the other needs the same change to stay consistent.
        /// </summary>
        public const string OptOut = "As part of our best efforts to provide a continually evolving and improving solution we enable cloud logging of your system to our cloud logging server. If you wish to opt out of cloud logging then set the SELLEVAN Cloud logging attribute to false. SELLEVAN may retain customer logging data indefinitely. NB: Data logging will continue for any other drivers or modules where the data logging option remains enabled ";
    }
}
