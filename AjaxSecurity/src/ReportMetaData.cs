/*
 * A static class of string constants, each holding exactly its own field name. Callers can use
 * these compile-checked names instead of repeating the string literals.
 */
namespace AjaxSecurity
{
    public static class ReportMetaData
    {
        public const string SELLEVANTools = "SELLEVANTools";
        public const string Licensing = "Licensing";
        public const string AjaxAuthentication = "AjaxAuthentication";
        public const string AjaxSiaConnection = "AjaxSiaConnection";
        public const string CreatingSecuritySystem = "CreatingSecuritySystem";
        public const string DeviceSiaMatching = "DeviceSiaMatching";
        public const string CreatingSiaReciever = "CreatingSiaReciever";
        public const string LicensingCheck = "LicensingCheck";
    }
}
