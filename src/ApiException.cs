/*
 * Wraps an error code and status text in an exception that also carries a ready-built Response, so
 * the error can be sent over the channel. JsonSerializer maps that Response's message type back to
 * plain Response when it is read.
 */
using System;
using Unity.Licensing.Ipc.Messages;

namespace Unity.Licensing.Ipc {
    public class ApiException : System.Exception {
        public const string MessageType = "ApiErrorResponse";

        public Response ErrorResponse { get; }

        public ApiException(int responseCode, string responseStatus)
            : base(responseStatus) {
            ErrorResponse = CreateResponse(responseCode, responseStatus);
        }

        public ApiException(int responseCode, string responseStatus, Exception innerException)
            : base(responseStatus, innerException) {
            ErrorResponse = CreateResponse(responseCode, responseStatus);
        }

        /// <summary>
        /// The exception's Message and the Response's ResponseStatus hold the same text.
        /// </summary>
        private static Response CreateResponse(int responseCode, string responseStatus)
            => new() {
                MessageType = MessageType,
                ResponseCode = responseCode,
                ResponseStatus = responseStatus,
            };
    }
}
