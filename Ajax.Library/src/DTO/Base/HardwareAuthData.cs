/*
 * Holds session tokens and the user id. A token counts as expired once more than 900 seconds have
 * passed since TokenDate, and is always expired while TokenDate is null.
 */
using System;

namespace Ajax.Library.DTO.Base
{
    public class HardwareAuthData
    {
        public string TokenKey;
        public string RefreshTokenKey;
        public string UserID;
        public DateTime? TokenDate;
        public bool IsTokenExpired => (DateTime.Now - (!TokenDate.HasValue ? DateTime.MinValue : TokenDate.Value)).TotalSeconds > 900;
    }
}
