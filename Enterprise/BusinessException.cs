/*
 * Defines a serializable business exception carrying two flags, automatic logging and automatic
 * transaction rollback, both false by default. The flags survive formatter serialization through a
 * matching pair of GetObjectData and the protected constructor; nothing in this type acts on them.
 */
namespace Enterprise
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class BusinessException : Exception
    {
        private bool _autoLoggingEnabled = false;
        private bool _autoTransactionRollbackEnabled = false;

        public bool AutoLoggingEnabled
        {
            get { return _autoLoggingEnabled; }
            set { _autoLoggingEnabled = value; }
        }

        public bool AutoTransactionRollbackEnabled
        {
            get { return _autoTransactionRollbackEnabled; }
            set { _autoTransactionRollbackEnabled = value; }
        }

        public BusinessException()
        {}

        public BusinessException(string msg) : base(msg)
        {}

        public BusinessException(string msg, Exception innerException) : base(msg, innerException)
        {}

        /// <summary>
        /// Reads the same keys that GetObjectData writes. The rollback flag is stored as
        /// AutoRollbackEnabled, not under its property name, so both methods must change together
        /// or deserialization throws for the missing key.
        /// </summary>
        protected BusinessException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this._autoLoggingEnabled = info.GetBoolean("AutoLoggingEnabled");
            this._autoTransactionRollbackEnabled = info.GetBoolean("AutoRollbackEnabled");
        }

        [Obsolete("Formatter-based serialization is obsolete and should not be used.")]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Values are looked up by key, so the order of these AddValue calls does not matter.
            info.AddValue("AutoLoggingEnabled", this.AutoLoggingEnabled);
            info.AddValue("AutoRollbackEnabled", this.AutoTransactionRollbackEnabled);

            base.GetObjectData(info, context);
        }
    }
}
