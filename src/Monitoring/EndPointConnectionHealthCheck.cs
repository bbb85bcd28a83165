/*
 * Health check that sends a GET request to a URL and passes when the reply has an accepted status
 * code; Diagnose records the outcome through HealthDiagnosticRegister.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace Infrastructure.Core.Monitoring
{
    public class EndPointConnectionHealthCheck : HealthCheck
    {
        private readonly string url;

        public string Name { get; private set;}

        public EndPointConnectionHealthCheck(string url, string serviceName = "")
        {
            this.url = url;
            Name = serviceName;
        }

        public void Execute()
        {
            try
            {
                using (var httpClient = new HttpClient())
                using (var response = httpClient.GetAsync(url).Result)
                {
                    // A rejected status throws inside the try block, so the catch below replaces
                    // it with a new EndPointConnectionFailed exception for the same URL.
                    if (!IsAValidResponse(response.StatusCode))
                    {
                        var exception = new HealthStatusException(HealthStatus.EndPointConnectionFailed);
                        exception.AddData("Url", url);
                        throw exception;
                    }
                }
            }
            catch (Exception e)
            {
                var exception = new HealthStatusException(HealthStatus.EndPointConnectionFailed, e.InnerException);
                exception.AddData("Url", url);
                throw exception;
            }
        }

        public HealthDiagnostic Diagnose()
        {
            return HealthDiagnosticRegister.Register(this);
        }

        /// <summary>
        /// Unauthorized and Forbidden count as success because the server did answer; for example
        /// 200, 401 and 403 pass, while 404 or 500 fail the check.
        /// </summary>
        private bool IsAValidResponse(HttpStatusCode statusCode)
        {
            var validResponses = new List<HttpStatusCode>
            {
                HttpStatusCode.OK,
                HttpStatusCode.Forbidden, 
                HttpStatusCode.Unauthorized
            };

            return validResponses.Contains(statusCode);
        }
    }
}
