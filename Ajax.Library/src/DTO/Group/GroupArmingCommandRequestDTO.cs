/*
 * Group arming command text plus the ignoreProblems flag sent with it.
 */
using Ajax.Library.DTO.Base;

namespace Ajax.Library.DTO.Group
{
    public class GroupArmingCommandRequestDTO : RequestDTO
    {
        public string command { get; set; }
        public bool ignoreProblems { get; set; }
    }
}
