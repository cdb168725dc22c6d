/*
 * Stamps every outgoing HTTP request with a device identifier and fixed client headers, plus a
 * bearer token except on OTP login and verify routes. As a DelegatingHandler it runs inside the
 * client pipeline: SendAsync reads two stored flags and tries the motherboard serial, then the
 * processor id, then a stored fallback UUID. Any hardware source that yields a blank id is
 * switched off in storage, so later requests skip it.
 */
using LantaVia.Storage;
using LantaVia.Utils;

namespace LantaVia.ApiService
{
    /// <summary>
    /// Handles the retrieval of security tokens for authenticating HTTP requests.
    /// This includes device IDs, security tokens | auth tokens, and other user credentials.
    /// </summary>
    class TokenHandler: DelegatingHandler
    {
        private ISmallDataStorage smallDataStorage;
        private UniqueIdHelper uniqueIdHelper;

        public TokenHandler(HttpMessageHandler innerHandler,ISmallDataStorage smallDataStorage,UniqueIdHelper uniqueIdHelper)
            : base(innerHandler)
        {
            this.smallDataStorage = smallDataStorage;
            this.uniqueIdHelper = uniqueIdHelper;
        }

        public string getDeviceId() {
            return uniqueIdHelper.GetMotherboardSerialNumber();
        }

        public string getProcessorId()
        {
            return uniqueIdHelper.GetProcessorId();
        }

        /// <summary>
        /// Null, empty and whitespace-only ids are invalid; anything else passes.
        /// </summary>
        public bool isValid(string? id) {
            if (string.IsNullOrWhiteSpace(id?.Trim()))
            {
                return false;
            }
            return true;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var deviceId = "";
            // Both flags are read from storage on every request, so a source switched off by one
            // request stays off for all later ones.
            var doesMotherboardWork = await smallDataStorage.doesMoterboardIdWork();
            var doesProcessorWork = await smallDataStorage.doesProcessorIdWork();
            if (doesMotherboardWork)
            {
                // A blank serial turns the motherboard flag off both in storage and locally, which
                // lets the processor id be tried in this same request.
                deviceId = getDeviceId();
                if(!isValid(deviceId))
                {
                    await smallDataStorage.setDoesMoterboardIdWork(false);
                    doesMotherboardWork = false;
                    deviceId = "";
                }
            }
            // The processor id is tried only when the motherboard source is off or has just
            // failed.
            if (doesProcessorWork && !doesMotherboardWork)
            {
                deviceId = getProcessorId();
                if (!isValid(deviceId))
                {
                    await smallDataStorage.setDoesProcessorIdWork(false);
                    doesProcessorWork = false;
                    deviceId = "";
                }
            }
            // Reached only when both hardware sources are off.
            if (!doesMotherboardWork && !doesProcessorWork)
            {
                deviceId = await uniqueIdHelper.getUUIDInLast(smallDataStorage);
            }

            // Avoid adding auth token in INIT / LOGIN routes
            if (!request.RequestUri!.ToString().Contains("otp-login/") && !request.RequestUri!.ToString().Contains("otp-verify/"))
            {
                // The route check is a substring match on the whole URI, so any address containing
                // either segment goes without the token.
                var token = await smallDataStorage.GetToken();

                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            }
            // These headers are added on every request, including the OTP routes that skip the
            // token.
            request.Headers.Add("D", deviceId);
            request.Headers.Add("S", "WC");
            request.Headers.Add("V", "251203");
            request.Headers.Add("Accept", "application/json;version=1.0");
            return await base.SendAsync(request, cancellationToken);
        }
    }
}
