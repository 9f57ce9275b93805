/*
 * Raised when the client's JSON reply cannot be turned into the expected type. It keeps the raw
 * reply text and the target type, so the failure can be inspected.
 */
using System;

namespace LibEvremex.McuBoot.Exceptions {
    public class ResponseDeserializationFailedException : McuBootException {
        private const string DefaultMessage = "Failed to deserialize mcumgr-client response";

        public readonly string Response;
        public readonly Type TargetDataType;

        public ResponseDeserializationFailedException(string response, Type targetDataType, Exception innerException) :
                base(DefaultMessage, innerException) {
            Response = response;
            TargetDataType = targetDataType;
        }

        public ResponseDeserializationFailedException(string response, Type targetDataType) : base(DefaultMessage) {
            Response = response;
            TargetDataType = targetDataType;

        }
    }
}
