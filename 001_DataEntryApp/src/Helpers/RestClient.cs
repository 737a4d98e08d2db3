/*
 * Static helpers that each create their own HttpClient, set an authorization header (bearer token,
 * basic credentials, or none), send one GET, POST or PUT request and return the response body as a
 * string on success. Any other status gives null, except that HttpGetRequest and HttpPutRequest
 * return the text "Unauthorized" on a 401, which lets callers tell a 401 apart from other
 * failures. Exceptions raised while sending or reading are rethrown to the caller. The client is
 * disposed when the method returns, so no header or connection state is shared between calls.
 */
using DataEntryApp.Models;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace DataEntryApp.Helpers
{
    public class RestClient
    {
        /// <summary>
        /// The result is a 2xx body, the status name on a 401, or null for any other status;
        /// callers must check for the string "Unauthorized" before treating the result as data.
        /// </summary>
        public static async Task<string> HttpGetRequest(string url, string userToken)
        {

            using (var client = new HttpClient())
            {
                try
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", userToken);
                    HttpResponseMessage response = await client.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        return await response.Content.ReadAsStringAsync();


                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // HttpStatusCode.ToString() gives the enum member name, so this returns
                        // "Unauthorized".
                        return response.StatusCode.ToString();
                    }
                    else
                        return null;
                }
                catch (Exception ex)
                {

                    throw ex;
                }
            }

        }

        /// <summary>
        /// No authorization header is sent, and a 401 is not singled out, so it yields null like
        /// any other failure.
        /// </summary>
        public static async Task<string> HttpGetRequestWithoutToken(string url)
        {

            using (var client = new HttpClient())
            {
                try
                {
                    HttpResponseMessage response = await client.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        return await response.Content.ReadAsStringAsync();


                    }

                    else
                        return null;
                }
                catch (Exception ex)
                {

                    throw ex;
                }
            }

        }

        public static async Task<string> HttpGetRequestLoginToken(string url, UserModel user)
        {
            using (var client = new HttpClient())
            {
                try
                {
                  // The Basic credential is "username:password" UTF-8 encoded and Base64'd; for
                  // example, user "a" and password "b" give "a:b", which is sent as "Basic YTpi".
                  client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                  Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", user.Username, user.Password))));
                    HttpResponseMessage response = await client.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        return await response.Content.ReadAsStringAsync();


                    }

                    else
                        return null;
                }
                catch (Exception ex)
                {

                    throw ex;
                }
            }

        }

        /// <summary>
        /// The POST carries no body content, and every non-success status, 401 included, gives
        /// null.
        /// </summary>
        public static async Task<string> HttpPostRequest(string url, string userToken)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", userToken);
                    var response = await client.PostAsync(url, null);
                    if (response.IsSuccessStatusCode)
                    {
                        return await response.Content.ReadAsStringAsync();
                    }
                    else
                        return null;
                }
                catch (Exception ex)
                {

                    throw ex;
                }
            }
        }
        public static async Task<string> HttpPutRequest(string url, HttpContent content, string userToken)
        {

            using (var client = new HttpClient())
            {
                try
                {
                        // TryAddWithoutValidation adds the "Bearer " + token text as is, without
                        // parsing it into an AuthenticationHeaderValue as the other methods do.
                        client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Bearer " + userToken);                   
                    HttpResponseMessage response = await client.PutAsync(url, content);
                    if (response.IsSuccessStatusCode)
                    {
                        return await response.Content.ReadAsStringAsync();
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // As in HttpGetRequest, a 401 returns the enum name "Unauthorized" rather
                        // than null.
                        return response.StatusCode.ToString();
                    }
                    else
                        return null;
                }
                catch (Exception ex)
                {

                    throw ex;
                }
            }


        }
    }
}
