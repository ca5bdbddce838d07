/*
 * Result codes for team requests; Empty is 0, the enum's default.
 */
using UnityEngine;
using Fennelia.Utilities;

namespace Fennelia.Networking.Games.Teams
{
    public enum ResponseCodes
    {
        Empty,
        Success,
        WrongPassword,
        TeamNotFound,
        InvalidRequest
    }
}
