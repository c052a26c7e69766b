/*
 * Hub-wide arming command text plus the ignoreProblems flag sent with it.
 */
using Ajax.Library.DTO.Base;

namespace Ajax.Library.DTO.Hub
{
    public class ArmingCommandRequestDTO : RequestDTO
    {
        public string command { get; set; }
        public bool ignoreProblems { get; set; }
    }
}
