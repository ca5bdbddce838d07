/*
 * Outcome of validating a command request: a success flag plus an error code, which stays 0 when
 * no code is given.
 */
using System;
using Fennelia.Networking.Commands;

namespace Fennelia.Networking
{
    [Serializable]
    public struct ValidationResult
    {
        public bool success;
        public byte errorCode;
        
        public ValidationResult(bool success)
        {
            this.success = success;
            errorCode = 0;
        }
        
        public ValidationResult(bool success, byte errorCode)
        {
            this.success = success;
            this.errorCode = errorCode;
        }
    }
}
