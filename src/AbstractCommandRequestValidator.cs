/*
 * Adapts the untyped request validator interface to a single request type T. The public Validate
 * casts the request and forwards it to the subclass's typed Validate, and subclasses build their
 * results through the static helpers below.
 */
using System;

namespace Fennelia.Networking
{
    /// <summary>
    /// Type safe abstract request validator
    /// </summary>
    public abstract class AbstractCommandRequestValidator<T> : ICommandRequestValidator where T : ICommandRequest
    {
        /// <summary>
        /// These two results are shared by every Succeed() and code-less Fail() call, so a
        /// validation needs no new result. ValidationResult is a struct, so each caller gets its
        /// own copy.
        /// </summary>
        private static readonly ValidationResult SUCCEED = new ValidationResult(true);
        private static readonly ValidationResult FAIL = new ValidationResult(false);

        protected abstract ValidationResult Validate(T request, int clientID, ValidationInfo info);
        
        public ValidationResult Validate(ICommandRequest request, int clientID, ValidationInfo info)
        {
            // A request that is not a T throws InvalidCastException here and never reaches the
            // subclass.
            return Validate((T) request, clientID, info);
        }

        protected static ValidationResult Succeed()
        {
            return SUCCEED;
        }

        protected static ValidationResult Fail()
        {
            return FAIL;
        }

        protected static ValidationResult Fail(byte errorCode)
        {
            return new ValidationResult(false, errorCode);
        }
    }
}
